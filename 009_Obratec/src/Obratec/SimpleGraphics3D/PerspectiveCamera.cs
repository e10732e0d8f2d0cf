/*
 * A right-handed perspective camera that keeps its view matrix, a per-axis sign of the look
 * direction and a field-of-view projection up to date, and turns a screen pixel into a world-space
 * pick ray. Every change to eye or target goes through BuildViewMatrix, which lets the base
 * rebuild the matrix first and then refreshes viewDirection.
 */
using System;
using Microsoft.DirectX;
using Obratec.Coordinates;
using System.Drawing;

namespace Obratec.SimpleGraphics3D
{
	public class PerspectiveCamera : Camera
	{
		/// <summary>
		/// Holds only the sign of each component of target minus eye, not a unit vector; see
		/// UpdateViewDirection.
		/// </summary>
		Vector3 viewDirection;
        public PerspectiveCamera(Vector3 eyePosition, Vector3 targetPoint, Vector3 upVector) : base(eyePosition, targetPoint, upVector)
        {
            // The clip planes are set before both matrices are built because BuildProjectionMatrix
            // reads them.
            _nearClipPlane = 0.01f;
			_farClipPlane = 1000.0f;
            BuildViewMatrix();
			BuildProjectionMatrix();
        }
		
		private void UpdateViewDirection()
		{
			// Each nonzero component is divided by its own magnitude, so it becomes +1 or -1 and
			// zeros stay 0; for example (3, -0.5, 0) becomes (1, -1, 0).
			viewDirection = TargetPoint - EyePosition;
			if(viewDirection.X != 0)
				viewDirection.X = viewDirection.X / (float)Math.Abs(viewDirection.X);
			if(viewDirection.Y != 0)
				viewDirection.Y = viewDirection.Y / (float)Math.Abs(viewDirection.Y);
			if(viewDirection.Z != 0)
				viewDirection.Z = viewDirection.Z / (float)Math.Abs(viewDirection.Z);				
			
		}

		protected override void BuildViewMatrix()
		{
			base.BuildViewMatrix ();
			UpdateViewDirection ();
		}

        public void Move(Vector3 deltaPosition)
        {
            // Vector3 is a value type, so only the local copy is scaled by 10. A delta of (0.1, 0,
            // 0) shifts eye and target by 1 unit together, which leaves the look direction
            // unchanged.
            deltaPosition.Multiply(10.0f);
            _targetPoint = _targetPoint + deltaPosition;
            _eyePosition = _eyePosition + deltaPosition;
            BuildViewMatrix();
        }

        protected override void BuildProjectionMatrix()
        {
            _projectionMatrix = Matrix.PerspectiveFovRH(_fov, AspectRatio, _nearClipPlane, _farClipPlane);
            RaiseChangedEvent("Camera Projection",EventArgs.Empty);
        }
		
		public override void UnProjectCoordinates(Point point, ref Vector3 rayOrigin, ref Vector3 rayDirection)
		{
			Vector3 v;
            Size csz = ProjectionSize;
			// The pixel is mapped to the -1..1 range and divided by the projection's scale terms;
			// at the centre of an 800 by 600 view, X 400 gives 2*400/800 - 1 = 0. Y is negated
			// because screen rows grow downward.
			v.X = ( ( ( 2.0f * point.X) / csz.Width  ) - 1 ) / _projectionMatrix.M11;
            v.Y = -(((( 2.0f * point.Y) / csz.Height ) - 1 ) / _projectionMatrix.M22);
			v.Z =  1.0f;			
			
			// Get the inverse view matrix
			Matrix invView = Matrix.Invert( _viewMatrix );

			// Transform the screen space pick ray into 3D space
            rayDirection.X = v.X * invView.M11 + v.Y * invView.M21 + v.Z * invView.M31;
			rayDirection.Y = v.X * invView.M12 + v.Y * invView.M22 + v.Z * invView.M32;
			rayDirection.Z = v.X * invView.M13 + v.Y * invView.M23 + v.Z * invView.M33;
			// The direction is normalized here, but the last step adds it to itself, so callers
			// receive a vector of length 2.
			rayDirection.Normalize();
			// The translation row of the inverse view matrix is the eye position in world space,
			// which becomes the ray origin.
			rayOrigin.X = invView.M41;
			rayOrigin.Y = invView.M42;
			rayOrigin.Z = invView.M43;

            // INCREASE THE DISTANCE //

            rayDirection = rayDirection + (rayDirection * 1.0f);
		}

        public override void CloneTo(object obj)
        {
            PerspectiveCamera camera = obj as PerspectiveCamera;
            // Only a PerspectiveCamera target receives the base state; any other object is left
            // untouched.
            if (camera != null)
            {
                base.CloneTo(camera);
            }
        }

        public override object Clone()
        {
            // The constructor rebuilds both matrices from the copied eye, target and up vectors,
            // and the size and clip planes are then copied through their properties.
            PerspectiveCamera camera = new PerspectiveCamera(_eyePosition, _targetPoint, _upVector);
            camera.ProjectionSize = ProjectionSize;
            camera.NearClipPlane = this.NearClipPlane;
            camera.FarClipPlane = this.FarClipPlane;
            camera.OrthoZoom = this.OrthoZoom;
            return camera;
        }
    }
}
