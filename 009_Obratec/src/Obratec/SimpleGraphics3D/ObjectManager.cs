/*
 * Holds the list of view objects and the subset that is selected, and re-raises each object's
 * change event as its own. Objects come in through Add and AddRange, or through the
 * CreateViewObject overloads, which pick a concrete type from the input and then call Add. Remove
 * and Clear unsubscribe each object, drop it from the selection and dispose it. The selection
 * methods set each object's Selected flag and keep _selectedObjects in step with it, and the move
 * and rotate methods act only on that list. Only Add, AddRange, Remove and Clear take the lock on
 * _viewObjects.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Coordinates=Obratec.Coordinates;
using Obratec.Logging;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Manager manages the objects - acts like a container for objects
	/// </summary>
	public class ObjectManager : Obratec.DataBinding.BindingSource
	{
		#region PRIVATE

		/// <summary>
		/// vtkLog records DirectX error strings before those errors are thrown again.
		/// </summary>
		[NonSerialized]
		private Log vtkLog = new Log(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString());
		private Device _device;
		private ArrayList _viewObjects, _selectedObjects, _objectFamily;
		#endregion
		/// <summary>
		/// This is the constructor - creates the lists that hold the view objects
		/// </summary>
		/// <param name="device">The device the objects are created on</param>
		public ObjectManager(Device device)
		{	
			// Init the objects manager
			_device = device;
			_viewObjects = new ArrayList();
			_selectedObjects = new ArrayList();
			_objectFamily = new ArrayList();
		}
		#region PUBLIC
		public IViewObject this  [ int index ] 
		{
			get
			{
				// Valid indexes run from 0 to Count-1; anything else throws ArgumentException.
				if (index >=0 && index < _viewObjects.Count)
					return _viewObjects[index] as IViewObject;

				throw new ArgumentException("invalid view objects index");
			}
		}

		public int Count
		{
			get 
			{
				return _viewObjects.Count;
			}
		}

		/// <summary>
		/// obj must derive from BindingSource, or the cast that follows throws. The change event is
		/// raised outside the lock.
		/// </summary>
		public void  Add(IViewObject obj)
		{
			lock(_viewObjects)
			{
				_viewObjects.Add(obj);
				((Obratec.DataBinding.BindingSource)obj).PropertyChanged += new Obratec.DataBinding.ChangedEventHandler(this.object_PropertyChanged);
			}
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}

		public void  AddRange(IViewObject[] objs)
		{
			lock(_viewObjects)
			{
				// The whole array goes into the list before any object is subscribed.
				_viewObjects.AddRange( objs);
				foreach( IViewObject vobj in objs )
				{
					Obratec.DataBinding.BindingSource vo = (Obratec.DataBinding.BindingSource)vobj;
					vo.PropertyChanged += new Obratec.DataBinding.ChangedEventHandler(this.object_PropertyChanged);
				}
			}
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}
		
		/// <summary>
		/// The object is disposed, so the caller must not use it afterwards.
		/// </summary>
		public void  Remove(IViewObject obj)
		{
			lock(_viewObjects)
			{
				((Obratec.DataBinding.BindingSource)obj).PropertyChanged -= new Obratec.DataBinding.ChangedEventHandler(this.object_PropertyChanged);
				_viewObjects.Remove(obj);
				_selectedObjects.Remove(obj);
				obj.Dispose();
				obj = null;
			}
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}

		public void  Clear()
		{
			lock(_viewObjects)
			{
				int count = _viewObjects.Count;
				// Walking backward from the end keeps the remaining indexes valid while items are
				// removed; a count of 3 visits indexes 2, 1 and 0.
				for(int i=count; i > 0; 	i-- )
				{
					IViewObject vo = (IViewObject)_viewObjects[i-1];
					((Obratec.DataBinding.BindingSource)vo).PropertyChanged -= new Obratec.DataBinding.ChangedEventHandler(this.object_PropertyChanged);
					_viewObjects.Remove(vo);
					_selectedObjects.Remove(vo);
					vo.Dispose();
					vo = null;
				}
			}
			
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}

		/// <summary>
		/// The change event is raised even when nothing was selected.
		/// </summary>
		public void DeSelectObjects()
		{
			// De-select the objects
			if( _selectedObjects.Count > 0)
			{
				foreach(IViewObject vo in _selectedObjects)
					vo.Selected = false;
				_selectedObjects.Clear();
			}
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}

        /// <summary>
        /// Objects that are not in the selection are left untouched.
        /// </summary>
        public void DeSelectObjects(IViewObject[] objs)
        {
            // De-select the objects(g)
            foreach (IViewObject vo in objs)
            {
                if (_selectedObjects.Contains(vo))
                {
                    vo.Selected = false;
                    _selectedObjects.Remove(vo);
                }
            }

            RaiseChangedEvent("ObjectManager", EventArgs.Empty);
        }
		
		/// <summary>
		/// Selected is set to true even for objects that are already in the list.
		/// </summary>
		public void SelectObjects(IViewObject[] objs)
		{
			foreach( IViewObject vo in objs )
			{
				vo.Selected = true;
				// An object that is already selected is not put in the list twice.
				if (!_selectedObjects.Contains(vo))
					_selectedObjects.Add(vo);
			}
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}

		/// <summary>
		/// Raises no change event of its own.
		/// </summary>
		public void MoveSelectedObjects(Vector3 deltaMove)
		{
			// Move selected objects
			foreach( IViewObject vo in _selectedObjects )
			{
				vo.Move(deltaMove);
			}
		}

		/// <summary>
		/// Every selected object must implement IRotatable, or the cast throws.
		/// </summary>
		public void RotateSelectedObjects(Vector3 deltaRotation)		
		{
			// Rotate the selected objects
			foreach( IViewObject vo in _selectedObjects )
			{
				((IRotatable)vo).Rotate(deltaRotation);
			}
		}

		public void RotateSelectedObjects(Microsoft.DirectX.Quaternion quater)		
		{
			// Rotate the selected objects
			foreach( IViewObject vo in _selectedObjects )
			{
				((IRotatable)vo).Rotate( quater );
			}
		}

		/// <summary>
		/// Every stored object must be a ViewableObject, or the foreach cast throws.
		/// </summary>
		internal Vector3 RightHand
		{
			set 
			{
				foreach( ViewableObject vo in _viewObjects )
				{
					vo.RightHand = value;
				}
			}
		}

		/// <summary>
		/// An unweighted average of the world centres: centres (0,0,0) and (2,4,0) give (1,2,0).
		/// With no objects the result is the origin.
		/// </summary>
		public Vector3 ObjectsCenter
		{
			// Calculate average center
			get 
			{
				Vector3 refPoint = new Vector3();
				foreach( ViewableObject vo in _viewObjects )
				{
					refPoint +=  vo.CenterInWorld;
				}
				if( _viewObjects.Count > 0)
				{
					refPoint.Multiply(1.0f / _viewObjects.Count);
				}
				return refPoint;
			}
		}

		/// <summary>
		/// Returns true whenever the list is not empty, even if the selected filter matched
		/// nothing, in which case the radius stays 0.
		/// </summary>
		public bool GetBoundingSphere(out Vector3 center, out float radius, bool selected)
		{
			// Merges all the sphere and returns one cumulative sphere for all the objects
			// based on Dan Sunday's bounding sphere merging method
			center = new Vector3();
			radius = 0;
			
			// If there are no objects, return false
			if( _viewObjects.Count == 0)
				return false;

			bool merged = false;
			foreach( ViewableObject vObj in _viewObjects )
			{
				if( !selected || (selected && vObj.Selected))
				{
					Vector3 tempCenter = new Vector3();
					// The sphere comes from each object's own GetBoundingSphere; for ManualMesh it
					// is in mesh coordinates.
					float tempRadius = vObj.GetBoundingSphere(_device, out tempCenter, false );
					Vector3 centerDelta = center - tempCenter;

					// The first sphere, or one that already contains the current one, replaces it.
					if( !merged || (centerDelta.Length() + radius) <= tempRadius )
					{
						center = tempCenter;
						radius = tempRadius;
					}
					else if( (centerDelta.Length() + tempRadius) > radius )
					{
						// Example: current (0,0,0) r1 and new (4,0,0) r1 give newRadius 3 and
						// radPer 0.5, so the centre moves to (2,0,0).
						float  newRadius = (centerDelta.Length() + radius + tempRadius)/2;
						// radPer is the fraction of the distance by which the centre moves.
						// Because centerDelta points from the new centre to the current one,
						// subtracting it moves the centre toward the new sphere. The distance
						// cannot be zero here: concentric spheres are handled by the first branch
						// or skipped by the test above.
						float  radPer = ( centerDelta.Length()+tempRadius-radius)/(2*centerDelta.Length());
						centerDelta.X = centerDelta.X * radPer;
						centerDelta.Y = centerDelta.Y * radPer;
						centerDelta.Z = centerDelta.Z * radPer;
						center -= centerDelta;
						radius = newRadius;                            
					}
					merged = true;
				}
			}
			return true;
		}

        /// <summary>
        /// Example: spheres at (0,0,0) and (4,0,0), both radius 1, give a box from (-1,-1,-1) to
        /// (5,1,1), a centre of (2,0,0) and a radius of 6. The "radius" is the full largest edge
        /// length, not half of it.
        /// </summary>
        public bool GetObjectsArea(out Vector3 center, out float radius, bool selected)
        {
            // Computes the box enclosing all the objects and returns its center
            // and its largest extent
			center = new Vector3();
			radius = 0;
			bool ret = false;
			// If there are no objects, return false
            if (_viewObjects.Count > 0)
            {
				// start and end begin at opposite extremes so that the first matching object sets
				// both of them.
				Vector3 start = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
				Vector3 end = new Vector3(float.MinValue,float.MinValue,float.MinValue);
				foreach( ViewableObject vObj in _viewObjects )
				{
					if( !selected || (selected && vObj.Selected))
					{
						Vector3 tempCenter = vObj.CenterInWorld;
						float tempRadius = vObj.RadiusInWorld;
						if( tempCenter.X-tempRadius < start.X) start.X = tempCenter.X-tempRadius;
						if( tempCenter.Y-tempRadius < start.Y) start.Y = tempCenter.Y-tempRadius;
						if( tempCenter.Z-tempRadius < start.Z) start.Z = tempCenter.Z-tempRadius;
						if( tempCenter.X+tempRadius > end.X ) end.X = tempCenter.X+tempRadius;
						if( tempCenter.Y+tempRadius > end.Y ) end.Y = tempCenter.Y+tempRadius;
						if( tempCenter.Z+tempRadius > end.Z ) end.Z = tempCenter.Z+tempRadius;
						ret = true;
					}
				}
				center = start;
				center = center + end;
				center.Multiply(0.5f);

				float tempArea = Math.Max(end.X-start.X, end.Y-start.Y);
				radius = Math.Max(tempArea, end.Z-start.Z);
            }

			// When no object matches, ret stays false and the centre and radius come from the
			// untouched extremes, so they are not meaningful.
			return ret;
        }

		/// <summary>
		/// Any change from any object is forwarded, whatever its source or path.
		/// </summary>
		protected void object_PropertyChanged(Obratec.DataBinding.IBindingSource source, String path, EventArgs asgs)
		{
			RaiseChangedEvent("ObjectManager", EventArgs.Empty);
		}
		#endregion
		/// <summary>
		/// Clear disposes every object and raises one change event.
		/// </summary>
		public	void Dispose()
        {
			// Dispose the objects
			Clear();
        }

        public IViewObject CreateViewObject(IMeshObject meshObj)
        {
			IViewObject iVObj=null;

			try
			{
				// Tool meshes are loaded from a file as ManualMesh and the rest become AutoMesh.
				// Without a device nothing is created, nothing is added and null is returned. Only
				// DirectXException is logged; other exceptions pass through unlogged.
				if (_device != null)
				{
					if(meshObj.Type == MeshType.Tool)
						iVObj = ManualMesh.CreateObject(_device, meshObj);
					else
						iVObj = AutoMesh.CreateObject(_device, meshObj);
				}
			}
			catch(DirectXException dxe)
			{
				vtkLog.Error(dxe.ErrorString);
				throw dxe;
			}

			if( iVObj != null)
				Add(iVObj);
			return iVObj;
        }

        /// <summary>
        /// Builds a ClipPlane and adds it. With no device it returns null without adding anything,
        /// and DirectX errors are logged and thrown again.
        /// </summary>
        public IViewObject CreateViewObject(IPlaneObject planeObj)
        {
			IViewObject iVObj = null;
			if (_device != null)
			{
				try
				{
					iVObj = ClipPlane.CreateObject(_device, planeObj);
				}
				catch(DirectXException dxe)
				{
					vtkLog.Error(dxe.ErrorString);
					throw dxe;
				}
			}
			if( iVObj != null)
				Add(iVObj);

            return iVObj;
        }

        /// <summary>
        /// Builds a PolyObject with the given name and adds it, under the same device and error
        /// rules as the other factories.
        /// </summary>
        public IViewObject CreateViewObject(Obratec.Coordinates.IObject3D object3d, String name)
        {
			IViewObject iVObj = null;
			if (_device != null)
			{
				try
				{
					iVObj = PolyObject.CreateObject(_device, object3d, name);
				}
				catch(DirectXException dxe)
				{
					vtkLog.Error(dxe.ErrorString);
					throw dxe;
				}
			}
			if( iVObj != null)
				Add(iVObj);

            return iVObj;
        }

        /// <summary>
        /// Builds a TextMesh and adds it, under the same device and error rules as the other
        /// factories.
        /// </summary>
        public IViewObject CreateViewObject(ITextObject textObj)
        {
			IViewObject iVObj = null;
			if (_device != null)
			{
				try
				{
					iVObj = TextMesh.CreateObject(_device, textObj);
				}
				catch(DirectXException dxe)
				{
					vtkLog.Error(dxe.ErrorString);
					throw dxe;
				}
			}
			if( iVObj != null)
				Add(iVObj);

            return iVObj;        
        }

		public IViewObject CreateViewObject(IMeshObject meshType, IObjectFamily family)
		{
			throw new Exception("Not implemented exception");
		}

		public IViewObject CreateViewObject(Coordinates.IObject3D object3d, IObjectFamily family)
		{
			throw new Exception("Not implemented exception");
		}

		public IViewObject CreateViewObject(ITextObject textType, IObjectFamily family)
		{
			throw new Exception("Not implemented exception");
		}
	}
}
