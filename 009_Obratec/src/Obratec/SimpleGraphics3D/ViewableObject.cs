/*
 * Keeps a 3D view object's placement and display state and turns them into the world matrix that
 * places it and its label on a Direct3D device. Each placement setter and Rotate rebuilds that
 * matrix through SetWorlMatrix, which passes it to the label and raises the "View object" change.
 * Name, Visible and Selected raise the same change without rebuilding the matrix. Intersect
 * inverts the matrix so subclasses can test rays in model space.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obratec.DataBinding;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Base of every view object: holds the model-space centre and radius its subclass computes,
	/// and places the object in the world by scale and rotation about that centre, then position,
	/// then the right-hand mirror.
	/// </summary>
	public abstract class ViewableObject : BindingSource, IViewObject
	{
		protected Device _device;
		protected Color _color;
		protected Color _selColor;
		/// <summary>
		/// Identity until a placement setter or Rotate first calls SetWorlMatrix; the constructor
		/// does not build it.
		/// </summary>
		protected Matrix _worldMatrix;
		/// <summary>
		/// Stays zero until a subclass sets it, and a new value reaches the world matrix only on
		/// the next SetWorlMatrix call.
		/// </summary>
		protected Vector3 _objectCenter;
		protected float _objectRadius;
		protected LabelObject _label;
		protected bool _visible;
		protected bool _selected;
		protected string _name;
		protected float _scale;
		protected Vector3 _rightHand;
		private Vector3 _position;
		private Vector3 _orientation;
		private Matrix _rotation;

		protected ViewableObject(Device device)
		{
			_device = device;
			_color = Color.White;
			_selColor = Color.Yellow;
			_worldMatrix = Matrix.Identity;
			_rotation = Matrix.Identity;
			_label = new LabelObject(device);
			_visible = true;
			_name = "";
			_scale = 1;
			_rightHand = new Vector3(1, 1, 1);
			// With no device, no events are subscribed, and Dispose skips unsubscribing for the
			// same reason.
			if(_device != null)
			{
				_device.DeviceLost += new EventHandler(device_DeviceLost);
				_device.DeviceReset += new EventHandler(device_DeviceReset);
			}
		}

		public abstract Color ObjectColor { get; set; }

		public abstract object OriginalObject { get; }

		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				RaiseChangedEvent("View object", EventArgs.Empty);
			}
		}

		public LabelObject LabelObj
		{
			get { return _label; }
		}

		public bool Visible
		{
			get { return _visible; }
			set
			{
				_visible = value;
				RaiseChangedEvent("View object", EventArgs.Empty);
			}
		}

		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				RaiseChangedEvent("View object", EventArgs.Empty);
			}
		}

		public Vector3 Position
		{
			get { return _position; }
			set
			{
				_position = value;
				SetWorlMatrix();
			}
		}

		/// <summary>
		/// Euler angles, applied about X, then Y, then Z; setting them drops rotations made by a
		/// quaternion.
		/// </summary>
		public Vector3 Orientation
		{
			get { return _orientation; }
			set
			{
				_orientation = value;
				_rotation = Matrix.RotationX(value.X) * Matrix.RotationY(value.Y) * Matrix.RotationZ(value.Z);
				SetWorlMatrix();
			}
		}

		public float Scale
		{
			get { return _scale; }
			set
			{
				_scale = value;
				SetWorlMatrix();
			}
		}

		/// <summary>
		/// Each component is 1 or -1; -1 mirrors the world along that axis.
		/// </summary>
		public Vector3 RightHand
		{
			get { return _rightHand; }
			set
			{
				_rightHand = value;
				if(_label != null)
					_label.RightHand = value;
				SetWorlMatrix();
			}
		}

		public Vector3 CenterInWorld
		{
			// Scale and rotation act about the centre, so this equals centre plus position,
			// mirrored by RightHand. For example, centre (1,0,0), position (2,0,0) and RightHand
			// (-1,1,1) give (-3,0,0).
			get { return Vector3.TransformCoordinate(_objectCenter, _worldMatrix); }
		}

		public float RadiusInWorld
		{
			// Rotation and a ±1 mirror keep lengths, so only the scale changes the radius.
			get { return _objectRadius * _scale; }
		}

		public void MoveTo(Vector3 position)
		{
			Position = position;
		}

		public void Move(Vector3 deltaPosition)
		{
			Position = _position + deltaPosition;
		}

		public void Rotate(Quaternion quaternion)
		{
			Matrix rotation = Matrix.Identity;
			rotation.AffineTransformation(1, Vector3.Empty, quaternion, Vector3.Empty);
			// DirectX matrices act on row vectors, so the new quaternion turns the object after
			// the rotations it already has.
			_rotation = _rotation * rotation;
			SetWorlMatrix();
		}

		public void Rotate(Vector3 deltaOrientation)
		{
			Orientation = _orientation + deltaOrientation;
		}

		/// <summary>
		/// Turns the world ray into model space and tests it there; a hidden object is never hit.
		/// Returns a positive value on a hit.
		/// </summary>
		public int Intersect(Vector3 rayPosition, Vector3 rayDirection)
		{
			if(!_visible)
				return -1;
			Matrix toModel = Matrix.Invert(_worldMatrix);
			rayPosition.TransformCoordinate(toModel);
			// TransformNormal skips the translation, so only scale, rotation and mirror act on the
			// direction. It is not renormalized, so its length changes by 1/scale.
			rayDirection.TransformNormal(toModel);
			return CheckIntersect(rayPosition, rayDirection);
		}

		protected virtual void SetWorlMatrix()
		{
			// Read left to right: move the centre to the origin, scale and rotate there, move to
			// centre plus position, then mirror. For example, with centre (1,0,0), position
			// (2,0,0), scale 2 and RightHand (-1,1,1), the point (2,0,0) becomes (1,0,0), then
			// (2,0,0), then (5,0,0), then (-5,0,0).
			_worldMatrix = Matrix.Translation(Vector3.Empty - _objectCenter)
				* Matrix.Scaling(_scale, _scale, _scale)
				* _rotation
				* Matrix.Translation(_objectCenter + _position)
				* Matrix.Scaling(_rightHand.X, _rightHand.Y, _rightHand.Z);
			if(_label != null)
				_label.SetWorldMatrix(_worldMatrix);
			RaiseChangedEvent("View object", EventArgs.Empty);
		}

		protected virtual void device_DeviceLost(object sender, EventArgs e)
		{
		}

		protected virtual void device_DeviceReset(object sender, EventArgs e)
		{
		}

		protected abstract int CheckIntersect(Vector3 rayPosition, Vector3 rayDirection);

		protected abstract void CalculateObjectCenterAndRadius();

		protected abstract void ReCreate();

		public abstract void Render(Device device);

		public abstract float GetBoundingSphere(Device device, out Vector3 center, bool selectedOnly);

		public virtual void Dispose()
		{
			if(_device != null)
			{
				// A new delegate with the same target and method compares equal, so this removes
				// the handlers the constructor added.
				_device.DeviceLost -= new EventHandler(device_DeviceLost);
				_device.DeviceReset -= new EventHandler(device_DeviceReset);
			}
		}
	}
}
