/*
 * Base for scene cameras. It holds eye position, target, up vector and the projection parameters,
 * while subclasses supply the projection matrix and the unprojection of a screen point into a ray.
 * Every view setter rebuilds a left-handed look-at matrix and raises a "Camera View" change, and
 * every projection setter calls the subclass's BuildProjectionMatrix. Moves and rotations change
 * the stored points first and rebuild the view once at the end.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obratec.DataBinding;

namespace Obratec.SimpleGraphics3D
{
	public abstract class Camera : BindingSource, IMoveable, IRotatable
	{
		protected float _orthoZoom = 0.1f;
		protected Vector3 _eyePosition;
		protected Vector3 _targetPoint;
		protected Vector3 _upVector;
		protected Matrix _viewMatrix;
		protected float _fov;
		protected float _nearClipPlane = 0.1f;
		protected float _farClipPlane = 1000.0f;
		protected float _projectionWidth = 200;
		protected float _projectionHeight = 200;
		protected Matrix _projectionMatrix;


		public Camera(Vector3 eyePosition, Vector3 targetPoint, Vector3 upVector)
		{
			// 45 degrees converted to radians, about 0.785.
			_fov = 45.0f / 57.29577951f;
			_eyePosition = eyePosition;
			_targetPoint = targetPoint;
			_upVector = upVector;
		}

		#region IClonable Members
		public abstract object Clone();

		#endregion

		public Vector3 EyePosition
		{
			get{return _eyePosition;}
			set
			{
				_eyePosition = value;
				BuildViewMatrix();
			}
		}

		public Vector3 TargetPoint
		{
			get{return _targetPoint;}
			set
			{
                
				_targetPoint = value;
				BuildViewMatrix();
			}
		}

		public Vector3 UpVector
		{
			get{return _upVector;}
			set
			{
				_upVector = value;
				BuildViewMatrix();
			}
		}

		public Matrix ViewMatrix
		{
			get
			{
				return _viewMatrix;
			}
			set
			{
				// Setting the matrix directly leaves eye, target and up unchanged; the next change
				// to any of them rebuilds it from those vectors.
				_viewMatrix = value;
                RaiseChangedEvent("Camera View", new EventArgs());
			}
		}

		public float FOV
		{
			get{return _fov;}
		}

		internal float AspectRatio
		{
			// Width over height, so the default 200 x 200 gives 1.
			get{return _projectionWidth/_projectionHeight;}
		}

		internal Size ProjectionSize
		{
			get
			{
				// Fractional sizes are truncated by the int casts.
				return new Size((int)_projectionWidth, (int)_projectionHeight);
			}
			set 
			{
				_projectionWidth = value.Width; 
				_projectionHeight = value.Height;
                BuildProjectionMatrix();
			}
		}

		public float NearClipPlane
		{
			get{return _nearClipPlane;}
			set
			{
				_nearClipPlane = value;
				BuildProjectionMatrix();
			}
		}

		public float FarClipPlane
		{
			get{return _farClipPlane;}
			set
			{
				_farClipPlane = value; 
				BuildProjectionMatrix();
			}
		}

		public Matrix ProjectionMatrix
		{
			get
			{
				return _projectionMatrix;
			}
			set
			{
				_projectionMatrix = value;
			}
		}


		#region IMoveable Members

		public void MoveTo(Vector3 position)
		{
			// Shifts eye and target together, so the view direction stays the same; moving the eye
			// from (0,0,-10) to (0,0,-5) also moves the target by (0,0,5).
			Move(position - _eyePosition);
		}

		public void Move(Vector3 deltaPosition)
		{
			_targetPoint = _targetPoint + deltaPosition;
              _eyePosition = _eyePosition + deltaPosition;
              BuildViewMatrix();
		}

		#endregion

		#region IRotatable Members

		public void Rotate(Microsoft.DirectX.Quaternion quaternion)
		{
			Matrix rotation = Matrix.Identity;
            // Scale 1, rotation about the world origin and no translation, so the camera orbits
            // the origin.
            rotation.AffineTransformation(1, new Vector3(), quaternion, Vector3.Empty);
            
            _eyePosition.TransformCoordinate(rotation);
            // The up vector is a direction, so it is rotated without translation.
            _upVector.TransformNormal(rotation);			
            _targetPoint.TransformCoordinate(rotation);
			BuildViewMatrix();		
		}

        /// <summary>
        /// Axis-angle input: X, Y and Z give the axis and W the angle in radians. Axis (0,1,0) with
        /// W = π gives q = (0, 1, 0, 0), a half turn about Y.
        /// </summary>
        public void Rotate(Vector4 vec4)
        {
            Quaternion q = new Quaternion();
            q.X = (float)Math.Sin((double)vec4.W / 2) * vec4.X;
            q.Y = (float)Math.Sin((double)vec4.W / 2) * vec4.Y;
            q.Z = (float)Math.Sin((double)vec4.W / 2) * vec4.Z;
            q.W = (float)(Math.Cos((double)vec4.W / 2));
            q.Normalize();

            this.Rotate(q);
        }

		public void Rotate(Vector3 deltaOrientation)
		{
			Matrix rx = Matrix.RotationX(deltaOrientation.X);
			Matrix ry = Matrix.RotationY(deltaOrientation.Y);
			Matrix rz = Matrix.RotationZ(deltaOrientation.Z);

			// With DirectX row vectors, rz is applied first, then ry, then rx.
			Matrix matrix = rz * ry * rx;
			_eyePosition.TransformCoordinate(matrix);
			_targetPoint.TransformCoordinate(matrix);
			_upVector.TransformNormal(matrix);

			BuildViewMatrix();
		}


		#endregion

        public float OrthoZoom
        {
            get { return _orthoZoom; }
            set { _orthoZoom = value; BuildProjectionMatrix(); }
        }
        
        protected abstract void BuildProjectionMatrix();

		protected virtual void BuildViewMatrix()
		{
			_viewMatrix = Matrix.LookAtLH(_eyePosition, _targetPoint, _upVector);
            RaiseChangedEvent("Camera View", new EventArgs());
		}

		#region Obratec.SimpleGraphics3D.ICloneable Members

		
		public virtual void CloneTo(object obj)
		{
			// Copies through the public setters, so the target rebuilds its matrices and raises
			// change events; a target that is not a Camera is left untouched.
			Camera cloned = obj as Camera;
			if(cloned != null)
			{
				cloned.EyePosition = this._eyePosition;
				cloned.TargetPoint = this._targetPoint;
				cloned.UpVector = this._upVector;
				cloned.ProjectionSize = this.ProjectionSize;
				cloned.NearClipPlane = this.NearClipPlane;
				cloned.FarClipPlane = this.FarClipPlane;
                cloned.OrthoZoom = this.OrthoZoom;
			}
        }

        public virtual void Dispose()
        {
        }

		#endregion

		#region ICameraUnprojection Members

		public abstract void UnProjectCoordinates(Point point, ref Vector3 rayOrigin, ref Vector3 rayDirection);


		#endregion
	}
}
