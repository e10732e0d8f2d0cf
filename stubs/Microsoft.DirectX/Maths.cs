// Stand-in for Managed DirectX's maths types (vectors, quaternion, matrix), computed for real with Direct3D's row vectors (v * M); the matrix work is handed on to SharpDX.Mathematics.
using System;
using DX = SharpDX;

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Empty { get { return new Vector3(); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }

        public static Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public float Length() { return (float)Math.Sqrt(Dot(this, this)); }

        public void Multiply(float s) { this = this * s; }

        /// <summary>A zero vector stays zero.</summary>
        public void Normalize()
        {
            float length = Length();
            if (length > 0)
                this = this * (1 / length);
        }

        public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }

        /// <summary>The point v * m, divided by w.</summary>
        public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
        {
            return From(DX.Vector3.TransformCoordinate(v.To(), m.To()));
        }

        public void TransformCoordinate(Matrix m) { this = TransformCoordinate(this, m); }

        /// <summary>The direction v * m: the translation row is left out.</summary>
        public void TransformNormal(Matrix m) { this = From(DX.Vector3.TransformNormal(To(), m.To())); }

        public override string ToString() { return string.Format("({0}, {1}, {2})", X, Y, Z); }

        internal DX.Vector3 To() { return new DX.Vector3(X, Y, Z); }
        internal static Vector3 From(DX.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public void Normalize()
        {
            float length = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            if (length > 0)
            {
                X /= length; Y /= length; Z /= length; W /= length;
            }
        }

        internal DX.Quaternion To() { return new DX.Quaternion(X, Y, Z, W); }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity { get { return From(DX.Matrix.Identity); } }
        public static Matrix Zero { get { return new Matrix(); } }

        public static Matrix operator *(Matrix a, Matrix b) { return From(a.To() * b.To()); }

        public static Matrix RotationX(float angle) { return From(DX.Matrix.RotationX(angle)); }
        public static Matrix RotationY(float angle) { return From(DX.Matrix.RotationY(angle)); }
        public static Matrix RotationZ(float angle) { return From(DX.Matrix.RotationZ(angle)); }
        public static Matrix Translation(Vector3 offset) { return From(DX.Matrix.Translation(offset.To())); }
        public static Matrix Scaling(float x, float y, float z) { return From(DX.Matrix.Scaling(x, y, z)); }
        public static Matrix Invert(Matrix m) { return From(DX.Matrix.Invert(m.To())); }

        /// <summary>Left-handed view: the eye looks down +z of view space.</summary>
        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            return From(DX.Matrix.LookAtLH(eye.To(), target.To(), up.To()));
        }

        /// <summary>Right-handed perspective: view space looks down -z; fovY in radians.</summary>
        public static Matrix PerspectiveFovRH(float fovY, float aspect, float near, float far)
        {
            return From(DX.Matrix.PerspectiveFovRH(fovY, aspect, near, far));
        }

        public static Matrix OrthoRH(float width, float height, float near, float far)
        {
            return From(DX.Matrix.OrthoRH(width, height, near, far));
        }

        /// <summary>Becomes scaling, then the rotation about the centre, then the translation.</summary>
        public void AffineTransformation(float scaling, Vector3 rotationCenter, Quaternion rotation, Vector3 translation)
        {
            this = From(DX.Matrix.AffineTransformation(scaling, rotationCenter.To(), rotation.To(), translation.To()));
        }

        internal DX.Matrix To()
        {
            return new DX.Matrix(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        internal static Matrix From(DX.Matrix m)
        {
            return new Matrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
            };
        }
    }

    /// <summary>A locked buffer's contents.</summary>
    public class GraphicsStream : IDisposable
    {
        /// <summary>
        /// Unlike Direct3D's GraphicsStream, which is a System.IO.Stream over locked memory, this
        /// one holds only the array, so it can't be read or written as a stream, and Close and
        /// Dispose do nothing.
        /// </summary>
        internal readonly Array Data;

        internal GraphicsStream(Array data) { Data = data; }

        public void Close() { }

        public void Dispose() { }
    }

    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }

        public string ErrorString { get { return Message; } }
    }
}
