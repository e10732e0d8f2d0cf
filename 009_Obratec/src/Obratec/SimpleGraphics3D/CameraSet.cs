/*
 * Keeps a table of seven preset cameras, one per ViewType, all aimed at a shared target point,
 * plus a separate working camera cloned from the preset chosen by SetCurrentView. SetupSystem
 * rebuilds the whole table as either perspective or orthogonal presets, keeping the working
 * camera's projection size, and runs whenever Perspective or RightHand changes. Edits to the
 * working camera stay out of the table until SaveView copies it back, while ShiftTarget and
 * ViewSize apply to the presets and the working camera alike. Property changes of the working
 * camera are re-raised as a "Cameras" change on this binding source.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;

using Obratec.DataBinding;

namespace Obratec.SimpleGraphics3D
{
	public class CameraSet : Obratec.DataBinding.BindingSource
	{
		/// <summary>
		/// Clip-plane extent; any value up to 1000 is treated as 1000 by SetViewClippingPlanes.
		/// </summary>
		private float			_objectsRadius;
		private Vector3			_rightHand;
		private bool			_perspectiveCamera;

		/// <summary>
		/// As a struct field it starts as the zero vector, so the presets built by the constructor
		/// surround the origin.
		/// </summary>
		private Vector3			_target; 

		//list of cameras
		private System.Collections.Hashtable _cameras;

        /// <summary>
        /// Always a clone of a preset, so zooming or moving it leaves the table untouched until
        /// SaveView.
        /// </summary>
        private Camera _currentView;
        private ViewType _curViewType;
		
		//_eyeDistance defines the classic distance from target , tarInitial on the z plane
		private float			eyeDistance;

		public CameraSet()
		{
			this._rightHand = new Vector3(1,1,1);
			//set eyeDisatance defaults
			this.eyeDistance = 100;
			this._objectsRadius = 1000;
			this._cameras = new Hashtable(7);
			_curViewType	= ViewType.Default;
			// _perspectiveCamera starts false, so the constructor builds orthogonal presets; with
			// no working camera yet SetupSystem uses a 200x200 projection size.
			SetupSystem();
		}

		private void SetupSystem()
		{
			Size viewSize = new Size(200,200);
			// On a rebuild the old presets must be disposed and removed first, because Dispose
			// clears the Hashtable and Hashtable.Add throws on a key already present.
			if(_currentView != null )
			{
				viewSize = _currentView.ProjectionSize;
				_currentView.PropertyChanged -= new ChangedEventHandler(_currentView_PropertyChanged);
				Dispose();
			}

			if(_perspectiveCamera)
			{
				CreatePerpespectiveCameras(viewSize);
			}
			else
			{
				CreateOrthogonalCameras(viewSize);
			}
			// The preset for the remembered view type becomes the new working camera, so a rebuild
			// keeps the chosen view type but discards any saved edits.
			Camera data = this[_curViewType];
			_currentView	= data.Clone() as Camera;
			_currentView.PropertyChanged += new ChangedEventHandler(_currentView_PropertyChanged);
		}

		private void CreatePerpespectiveCameras(Size size)
		{
			Camera data			= null;

			int		samp		= 1;
			//intial target and eye positions
			Vector3 tarInitial	= new Vector3(_target.X,_target.Y,_target.Z );
			// With eyeDistance 100 the default eye sits at target + (0, 70, -70), about 99 units
			// away, looking down at the target from above.
			Vector3 eye			= _target + new Vector3(0,eyeDistance * 0.7f,-eyeDistance*0.7f);

			Vector3 upInitial	= new Vector3(0,1,0);

			data				=  new PerspectiveCamera(eye, tarInitial , upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Default,data);

			//FRONT : RIGHT HAND
			eye					= _target + new Vector3(0, 0, samp*eyeDistance);
			upInitial			= new Vector3(0,1,0);

			data				= new PerspectiveCamera(eye, tarInitial, upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Front, data);
			
			//BACK
			eye					= _target + new Vector3(0,0,-samp*eyeDistance);
			upInitial			= new Vector3(0,1,0);

			data				= new PerspectiveCamera(eye, tarInitial, upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Back, data);

			//TOP
			eye					= _target +new Vector3(0,eyeDistance,0);
			// Looking straight along the Y axis, a Y up vector would be parallel to the view
			// direction, so Top and Bottom use Z as up.
			upInitial			= new Vector3(0,0,1);

			data				= new PerspectiveCamera(eye, tarInitial, upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Top, data);

			//BOTTOM
			eye					= _target + new Vector3(0,-eyeDistance,0);
			upInitial			= new Vector3(0,0,1);

			data				= new PerspectiveCamera(eye, tarInitial, upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Bottom, data);
			
			
			//LEFT
			eye					= _target + new Vector3(eyeDistance,0,0);
			upInitial			= new Vector3(0,1,0);

			data				= new PerspectiveCamera(eye, tarInitial, upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Left, data);

			//RIGHT
			eye					= _target +new Vector3(-eyeDistance,0,0);
			upInitial			= new Vector3(0,1,0);

			data				= new PerspectiveCamera(eye, tarInitial, upInitial);
			data.ProjectionSize = size;
			_cameras.Add(ViewType.Right, data);
		}

		private void CreateOrthogonalCameras(Size size)
		{			
			Camera data				= null;
			
			int		samp			= 1;
			Vector3 tarInitial		=  new Vector3(_target.X,_target.Y,_target.Z );
			// 0.577 is about 1/√3, so with eyeDistance 100 the eye lies near (-57.7, -57.7, -57.7)
			// from the target, about 100 units along the diagonal.
			Vector3 eye				= _target + new Vector3(-eyeDistance*0.577f,-samp*eyeDistance*0.577f,-samp*eyeDistance*0.577f);
		    
			Vector3 upInitial		= new Vector3( 0,1,0 );
			// The two cross products keep the part of up perpendicular to the view direction: view
			// (1,1,1) and up (0,1,0) give (-1,0,1), then (-1,2,-1), normalised to about (-0.41,
			// 0.82, -0.41).
			Vector3 cross			= Vector3.Cross(_target - eye, upInitial);

			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();
			data					= new OrthogonalCamera(eye , tarInitial , upInitial);
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Default, data);

			//FRONT : RIGHT HAND
			eye						= _target + new Vector3(0,0,-eyeDistance * samp );
			upInitial				= new Vector3(0,1,0);

			cross					= Vector3.Cross(_target - eye, upInitial);
			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();

			
			data					= new OrthogonalCamera(eye, tarInitial, upInitial);
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Front, data);
			
			//LEFT
			eye						= _target + new Vector3(-eyeDistance,0,0);
			upInitial				= new Vector3(0,1,0);
			
			cross					= Vector3.Cross(_target - eye, upInitial);
			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();

			data					= new OrthogonalCamera(eye, tarInitial, upInitial);
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Right, data);

			//BACK
			eye						= _target + new Vector3(0,0,eyeDistance * samp);
			upInitial				= new Vector3(0,1,0);

			cross					= Vector3.Cross(_target - eye, upInitial);
			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();

			data					= new OrthogonalCamera(eye,tarInitial ,upInitial );
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Back, data);

			//RIGHT
			eye						=_target + new Vector3(eyeDistance,0,0);
			upInitial				= new Vector3(0,1,0);

			cross					= Vector3.Cross(_target - eye, upInitial);
			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();
		    
			data					= new OrthogonalCamera(eye, tarInitial, upInitial);
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Left, data);
			//TOP
			eye						= _target + new Vector3(0,-samp *eyeDistance,0);
			upInitial				= new Vector3(0,0,-1);

			cross					= Vector3.Cross(_target - eye, upInitial);
			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();

			data					= new OrthogonalCamera(eye, tarInitial, upInitial);
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Top, data);
			//BOTTOM
			eye						= _target + new Vector3(0,samp * eyeDistance,0);
			upInitial				= new Vector3(0,0,1);

			cross					= Vector3.Cross(_target - eye, upInitial);
			upInitial				= Vector3.Cross(cross, _target - eye);
			upInitial.Normalize();

			data					= new OrthogonalCamera(eye, tarInitial, upInitial);
			data.ProjectionSize		= size;
			_cameras.Add(ViewType.Bottom, data);
		}

		#region Properties

		internal Vector3 RightHand 
		{ 
			get 
			{ 
				return _rightHand; 
			}
			set 
			{ 
				_rightHand = value;
				// Rebuilding replaces the working camera and every saved preset before listeners
				// hear of it.
				SetupSystem();
				RaiseChangedEvent("Cameras", EventArgs.Empty);
			}
		}
		/// <summary>
		/// Perspective or orthogonal presets; changing it rebuilds every preset like RightHand.
		/// </summary>
		public bool Perspective
		{
			get { return _perspectiveCamera; }
			set
			{
				_perspectiveCamera = value;
				SetupSystem();
				RaiseChangedEvent("Cameras", EventArgs.Empty);
			}
		}
        /// <summary>
        /// TargetPoint is the target point for all camera data
        /// along with its Axes and orientation
        /// </summary>
        public Vector3 TargetPoint
        {
            get
            {
                return _target;
            }
            set
            {                
                // Moving the target from (0,0,0) to (10,0,0) shifts every camera by (10,0,0),
                // keeping their offsets from the target.
                Vector3 delta = value - _target;
                ShiftTarget(delta);
            }
        }
		
		public Camera this[ViewType type]
		{
			get 
			{
				// Yields null for a view type with no entry in the table.
				return _cameras[type] as Camera;
			}
		}

		public float ObjectsRadius 
		{
			set 
			{
				_objectsRadius = value;
				// Only the working camera's clip planes change; a preset gets them when
				// SetCurrentView next clones it.
				SetViewClippingPlanes();
			}
		}

		#endregion 
				
		public Camera CurrentViewer
		{
			get { return _currentView; }
		}
		public ViewType CurrentViewerType
		{
			get{ return _curViewType;}
		}
		#region Camera Move virtual

        /// <summary>
        ///  Shift the target point and all the cameras along the
        ///  shift point 
        /// </summary>
        /// <param name="delta">points to shift</param>
		public void ShiftTarget(Vector3 delta) 
		{
			_target += delta;
            // The working camera is a clone, so it must be moved on its own besides the presets in
            // the table.
            _currentView.Move(delta);
			foreach( Camera cam in _cameras.Values)
			{
				cam.Move(delta);
			}
		}

		#endregion

        public void SetCurrentView(ViewType type)
        {
            // The preset for type must exist, since its clone becomes the new working camera after
            // the old one is detached and disposed.
            _currentView.PropertyChanged -= new ChangedEventHandler(_currentView_PropertyChanged);
            _currentView.Dispose();
            Camera data         = this[type];
            _currentView		= data.Clone() as Camera;
			_curViewType		= type;
			SetViewClippingPlanes();
			_currentView.PropertyChanged += new ChangedEventHandler(_currentView_PropertyChanged);
            RaiseChangedEvent("Cameras", EventArgs.Empty);
        }

		private void SetViewClippingPlanes()
		{
			// A radius of 2500 gives far 2500 and near -2500, while any radius up to 1000,
			// including the default, gives 1000 and -1000.
			if(_objectsRadius > 1000 )
			{
				CurrentViewer.FarClipPlane  = _objectsRadius;
				CurrentViewer.NearClipPlane	= -_objectsRadius;
			}
			else
			{
				CurrentViewer.FarClipPlane	= 1000;
				CurrentViewer.NearClipPlane	= -1000;
			}
		}


		#region special set view


        internal Size ViewSize
        {
            get 
            {
                return _currentView.ProjectionSize;
            }
            set
            {
                // Every preset is resized too, so switching views keeps the viewport size.
                foreach(Camera cam in _cameras.Values) 
                {
                    cam.ProjectionSize = value;
                }
                _currentView.ProjectionSize = value;
            }
        }

        public void SaveView()
        {
            Camera clone            = _currentView.Clone() as Camera;
            // Storing a copy lets the working camera keep changing without touching the saved
            // preset.
            this._cameras[_curViewType] = clone;
        }

        public void Zoom(float factor)
        {
            if(_perspectiveCamera)
            {
                // Perspective zoom scales the eye-to-target vector: with the eye 100 units away,
                // factor 0.5 moves it to 50 units on the same line.
                Vector3 dir     = CurrentViewer.EyePosition - CurrentViewer.TargetPoint;
                dir.Multiply(factor);
                CurrentViewer.EyePosition = CurrentViewer.TargetPoint + dir;
            }
            else
            {
                // Orthogonal cameras keep the eye in place and scale OrthoZoom instead.
                CurrentViewer.OrthoZoom *= factor;
            }
        }
		/// <summary>
		/// We have to forward the property changed to us so MVG3DData will know about the cameras changes
		/// </summary>
		/// <param name="source"></param>
		/// <param name="path"></param>
		/// <param name="args"></param>
		protected void _currentView_PropertyChanged(IBindingSource source, string path, EventArgs args)
		{
			RaiseChangedEvent("Cameras", EventArgs.Empty);
		}
		#endregion
        public void Dispose()
        {
            // Leaves the table empty and _currentView null, so only SetupSystem, which builds a
            // new working camera, can follow.
            foreach(Camera cam in this._cameras.Values)
            {
                cam.Dispose();
            }
            _currentView.PropertyChanged -= new ChangedEventHandler(_currentView_PropertyChanged);

            this._cameras.Clear();
            _currentView.Dispose();
            _currentView        = null;
        }
	}
}
