/*
 * Maps points into a plane by rotating them so that the polygon normal lines up with the plane
 * normal, then translating them by the plane origin. The constructor normalizes both normals and
 * precomputes the axis, angle cosine and shift that TransformPoint reuses.
 */
using System;
using Microsoft.DirectX;
using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.SimpleGraphics3D
{
    public class PolyTransformer
    {
        private Coord3D _planeOrigin;
        private Coord3D _planeNormal;
        private Coord3D _polyNormal;
        private Coord3D _shift;
        private double _cosAngle;
        private Coord3D _rotAxis;

        public PolyTransformer(ICoord3D planeOrigin, ICoord3D planeNormal, ICoord3D polyNormal)
        {
            _planeOrigin = new Coord3D(planeOrigin);
            _planeNormal = new Coord3D(planeNormal);
            _polyNormal = new Coord3D(polyNormal);
            _planeNormal.Normalize();
            _polyNormal.Normalize();
            ConfigTransform();
        }

        private void ConfigTransform()
        {
            _rotAxis = _planeNormal ^ _polyNormal;
            _rotAxis.Normalize();
            _cosAngle = _planeNormal * _polyNormal;
            // The origin rotates to itself, so the shift equals the plane origin.
            Coord3D tranPoint = RotatePoint(new Coord3D(0, 0, 0), _cosAngle, _rotAxis);
            _shift = _planeOrigin - tranPoint;
        }

        public ICoord3D TransformPoint(ICoord3D point)
        {
            return _shift + RotatePoint(new Coord3D(point), _cosAngle, _rotAxis);
        }

        private Coord3D RotatePoint(Coord3D point, double cosAngle, Coord3D rotAxis)
        {
            Coord3D p2;
            double sinAngle;
            sinAngle = Math.Sqrt((1.0 - cosAngle * cosAngle));

            // Rodrigues' rotation about the unit axis; taking point ^ axis rather than axis ^
            // point reverses the turn, which carries the polygon normal onto the plane normal. The
            // sine is taken as non-negative, covering angles from 0 to 180 degrees.
            p2 = point * cosAngle + rotAxis * (rotAxis * point) * (1.0 - cosAngle) + (point ^ rotAxis) * sinAngle;

            return p2;
        }
    }
}
