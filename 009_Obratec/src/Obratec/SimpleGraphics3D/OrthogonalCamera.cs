using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System;

namespace Obratec.SimpleGraphics3D
{
	public class OrthogonalCamera : Camera
	{
		public OrthogonalCamera( Vector3 eyePosition, Vector3 targetPoint, Vector3 upVector ) 
			: base ( eyePosition, targetPoint, upVector )
		{
			// Set the near/far clip plane
			_nearClipPlane = -1000.0f;
			_farClipPlane = 1000.0f;			

			BuildViewMatrix();
			BuildProjectionMatrix();
		}

		public Vector3 ViewDirection
		{
			get
			{
				Vector3 diff = TargetPoint - EyePosition;
				return diff;
			}
		}

		protected override void BuildViewMatrix()
		{
			// Wrap the base function
			base.BuildViewMatrix();
		}

		protected override void BuildProjectionMatrix()
		{
			// Re-create the projection matrix specific for this camera type
			_projectionMatrix = Matrix.OrthoRH( _projectionWidth * _orthoZoom, _projectionHeight * _orthoZoom, _nearClipPlane, _farClipPlane );
			RaiseChangedEvent("Camera Projection", EventArgs.Empty);
		}

		public override void UnProjectCoordinates(Point point, ref Vector3 rayOrigin, ref Vector3 rayDirection )
		{
			// This function is used by ObjectPicking to get approximate 3D coords from 2D

			// Get the current size of the projection
			Size size = ProjectionSize;

			// First transform the screen coord to camera space, using projection matrix			
			Vector3 startPoint = new Vector3();
			// Maps the pixel to -1..1 and divides by the projection scale, e.g. x=0 on a 200-wide
			// view gives -1/M11.
			startPoint.X =  (( ( 2.0f * point.X ) / size.Width)  - 1) / _projectionMatrix.M11;
			startPoint.Y = -(((2.0f * point.Y) / size.Height) - 1) / _projectionMatrix.M22;
			startPoint.Z = 0;

			// Now transform this ray with respect to current view
			Matrix inverseViewMatrix = Matrix.Invert( _viewMatrix );
			
			rayOrigin.X = startPoint.X * inverseViewMatrix.M11 + startPoint.Y * inverseViewMatrix.M21 + startPoint.Z * inverseViewMatrix.M31;
			rayOrigin.Y = startPoint.X * inverseViewMatrix.M12 + startPoint.Y * inverseViewMatrix.M22 + startPoint.Z * inverseViewMatrix.M32;
			rayOrigin.Z = startPoint.X * inverseViewMatrix.M13 + startPoint.Y * inverseViewMatrix.M23 + startPoint.Z * inverseViewMatrix.M33;
			rayOrigin += TargetPoint;
			// Moves the origin far back along the view so the ray starts in front of every object;
			// the direction is not normalised.
			rayOrigin += ViewDirection * -10000;
			rayDirection = ViewDirection;
		}

		public override void CloneTo (object obj)
		{
			OrthogonalCamera cam = obj as OrthogonalCamera;
			if (cam != null)
			{
				base.CloneTo (cam);
			}
		}

		#region ICloneable Members
		public override object Clone ()
		{
			// The clone is built with the default clip planes, so they are copied over afterwards.
			OrthogonalCamera cam=new OrthogonalCamera (_eyePosition, _targetPoint, _upVector);
			cam.ProjectionSize = ProjectionSize;
			cam.NearClipPlane = NearClipPlane;
			cam.FarClipPlane = FarClipPlane;
			cam.OrthoZoom = OrthoZoom;
			return cam;
		}
		#endregion
	}
}
