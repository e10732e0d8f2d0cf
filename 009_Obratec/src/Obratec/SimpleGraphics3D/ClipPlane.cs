/*
 * Draws a plane object as a flat square in Direct3D. Create sets up both materials, computes six
 * corner points of a square scaled by the plane's SideSize and moved onto its location and normal,
 * and copies them into a vertex buffer from which the bounding sphere is taken. Render draws that
 * buffer as a four-triangle strip, and CheckIntersect tests a ray against the same vertices. The
 * buffer lives in the default pool, so it is released on device loss and rebuilt on reset or
 * lazily when null. Property changes of the plane object trigger a full rebuild and a "Plane
 * object" change.
 */
using System;
using System.Drawing;
using System.Reflection;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

using Obratec.DataBinding;
using Obratec.Logging;
using Obratec.Coordinates;

namespace Obratec.SimpleGraphics3D
{
	[Serializable]
	public class ClipPlane : ViewableObject , IColorable
	{
        /// <summary>
        /// Static and non-serialized, shared by every instance and named after the declaring type.
        /// </summary>
        [NonSerialized]
		private static Log vtkLog	= new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());

		//plane fills the device in his projection space , with a size of zero's a simple default plane is created
		//with 6 points and normals
		private ushort			_numPoints;
		private IPlaneObject	_originalObject;
		private VertexBuffer	_vertexBuffer;

		private Material		_material;
		private Material		_selMaterial;
		/// <summary>
		/// World-space corners once TransformPoints has run; CreateVertexBuffer copies them into
		/// the buffer.
		/// </summary>
		private Vector3[]		_conorPoints;
		/// <summary>
		/// One normal shared by every vertex, taken from the plane object.
		/// </summary>
		private Vector3			_planeNormal;
        /// <summary>
        /// Private so instances come from CreateObject; a plane object that is a BindingSource is
        /// watched for changes until Dispose detaches the handler.
        /// </summary>
        private ClipPlane(Device device, IPlaneObject objectData) : base(device)
		{
			_originalObject		= objectData;
			if(_originalObject is BindingSource)
			{
				((BindingSource)_originalObject).PropertyChanged +=  new ChangedEventHandler(_originalObject_PropertyChanged);
			}
		}

		public override System.Drawing.Color ObjectColor 
		{ 
			get { return _color; } 
			set 
            {
                // Only the normal material follows the new color; the selection material keeps its
                // own.
                _material.Specular = _material.Emissive = _material.Diffuse = _material.Ambient = _color = value; 
                RaiseChangedEvent("View object", EventArgs.Empty); 
            }
		}
    
		public override object OriginalObject
		{
			get{ return _originalObject;}
		}
		public static ClipPlane CreateObject(Device device, IPlaneObject planeObj)
		{
            ClipPlane mvgPlane = null;
			mvgPlane		= new ClipPlane(device,planeObj);

			// Any exception while building the geometry, including one rethrown by
			// CreateVertexBuffer, is logged and turns the result into null, so callers must check
			// for null.
			try
			{
				mvgPlane.Create(device, planeObj);
                mvgPlane.Name   = planeObj.Name;
			}
			catch(Exception e)
			{
				vtkLog.Error(e.Message);
				mvgPlane	= null;
			}
			return mvgPlane;
		}

        protected void Create(Device device, IPlaneObject objectData)
        {
            _material = new Microsoft.DirectX.Direct3D.Material();
            // Both materials take whatever _color and _selColor hold at this point.
            _material.Specular = _material.Emissive = _material.Diffuse = _material.Ambient = _color = this._color;

            _selMaterial = new Microsoft.DirectX.Direct3D.Material();
            _selMaterial.Specular = _selMaterial.Emissive = _selMaterial.Diffuse = _selMaterial.Ambient = _selColor = this._selColor;

            // The corners must exist before the buffer copies them, and the label offset needs the
            // center and radius that CreateVertexBuffer computes.
            CreateConorPoints(objectData);
            CreateVertexBuffer(device);
            _label.AutoOffset(this._objectCenter, _objectRadius);
        }

        /// <summary>
        /// Fills our _conorPoints array with 6 points as a polygon strip.
        /// Creates a square centered at taget point with a side size ,sidesize
        /// and transformed for given Object Data 
        /// </summary>
        /// <param name="objectData"></param>
		private void CreateConorPoints(IPlaneObject objectData)
		{
			_numPoints			= 6;
			float sideSize		= objectData.SideSize;

			_conorPoints		= new Vector3[_numPoints];

			// Corners run from -sideSize to +sideSize in the z=0 plane, so a SideSize of 5 gives a
			// square of side 10 whose normal is (0,0,1).
			_conorPoints[0]		= new Vector3(-sideSize,-sideSize,0);
			_conorPoints[1]		= new Vector3(-sideSize,sideSize,0);
			_conorPoints[2]		= new Vector3(sideSize,sideSize,0);
			_conorPoints[3]		= new Vector3(sideSize,-sideSize,0);
            // The last two points repeat the first two, so the four-triangle strip in Render
            // closes the square.
            _conorPoints[4]		= new Vector3(-sideSize,-sideSize,0);
            _conorPoints[5]		= new Vector3(-sideSize, sideSize,0);

			TransformPoints(objectData);
		}
        /// <summary>
        /// Transforms the 6 conor points to given plane data.
        /// </summary>
        /// <param name="planeObj"></param>
        protected void TransformPoints(IPlaneObject planeObj)
		{
			// The transformer is built from the plane's location, its normal and (0,0,1), the
			// normal of the local square; each corner goes through it as a Coord3D and is stored
			// back as a float Vector3.
			_planeNormal		= new Vector3((float)planeObj.Normal.X,(float)planeObj.Normal.Y,(float)planeObj.Normal.Z);
			//Transform our conor points to this range,
            PolyTransformer transf	= new PolyTransformer(planeObj.Location, planeObj.Normal , new Coord3D(0, 0, 1));
			for(int j=0 ; j < _numPoints ; j++)
			{
				ICoord3D tCoord		= transf.TransformPoint(new Coord3D(_conorPoints[j].X , _conorPoints[j].Y , _conorPoints[j].Z));
				_conorPoints[j]		= new Vector3((float)tCoord.X , (float)tCoord.Y,(float)tCoord.Z);
			}
		}
		/// <summary>
		/// Clean up old VertexBuffer and spawn a new one
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RestoreDeviceObjects(object sender, EventArgs e)
		{
			if(_vertexBuffer != null && !_vertexBuffer.Disposed) 
			{
				_vertexBuffer.Dispose();
			}
			CreateVertexBuffer((Device)sender);
		}
		/// <summary>
		/// Creates a new VertexBuffer with _numPoints and _vertexFormat
		/// Fills the position ,and normal of our _conorPoints
		/// Calculates sphere's center and radius
		/// Sets the World matrix.
		/// </summary>
		/// <param name="device">Device</param>
        protected void CreateVertexBuffer(Device device)
		{
			// Releasing any previous buffer first keeps repeated calls from Create, Render and
			// device reset from leaving old buffers alive.
			if(_vertexBuffer != null) 
			{
				_vertexBuffer.Dispose();
				_vertexBuffer = null;
			}

			try
			{
				int numPointsN = (int)_numPoints;

				// Default-pool resources must be released before a Direct3D device reset, which is
				// why device_DeviceLost disposes this buffer.
				VertexBuffer createValue = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), (int)_numPoints, device, Usage.None,CustomVertex.PositionNormalColored.Format, Pool.Default);
                CustomVertex.PositionNormalColored[] value = (CustomVertex.PositionNormalColored[])createValue.Lock(0, typeof(CustomVertex.PositionNormalColored), LockFlags.None, numPointsN);
				
				for(int j = 0;j < _numPoints;j++)
				{
					value[j].Position = this._conorPoints[j];
					value[j].Normal	  = _planeNormal;
					// 0x80FFFFFF exceeds int.MaxValue, so the cast needs unchecked.
					value[j].Color		= unchecked((int)0x80FFFFFF);
				}
				_vertexBuffer = createValue;
				// Unlocking comes before the bounding sphere, because
				// CalculateObjectCenterAndRadius locks the buffer again.
				createValue.Unlock();
				if(_vertexBuffer != null )
				{
					CalculateObjectCenterAndRadius();
				}
				SetWorlMatrix();
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Find the center and radius of our clip plane
		/// Use DirectX ComputeBoundingSphere method to get the info.
		/// </summary>
		protected override void CalculateObjectCenterAndRadius()
		{
			_objectRadius = 0.0f;

			try
			{
				// The whole buffer is locked and read with its vertex format; the finally block
				// unlocks it even if the computation throws.
				_objectRadius = Geometry.ComputeBoundingSphere(_vertexBuffer.Lock(0,LockFlags.None) , CustomVertex.PositionNormalColored.Format,out _objectCenter);
			}
			finally 
			{
				_vertexBuffer.Unlock();
			}
			string message = String.Format("ply {0} center ({1}) radius ({2})",this.Name , this._objectCenter, this._objectRadius );
			vtkLog.Info(message);
		}
		
		public VertexBuffer GetVertexBuffer()
		{
			return _vertexBuffer;
		}

		protected override void device_DeviceLost(object sender, EventArgs e)
		{
			if(_vertexBuffer != null)
			{
				_vertexBuffer.Dispose();
				// With the field null, Render and GetBoundingSphere rebuild the buffer lazily if
				// the reset handler has not done so.
				_vertexBuffer = null;
			}
		}

		protected override void device_DeviceReset(object sender, EventArgs e)
		{
			// Rebuilds on the stored device rather than the sender.
			CreateVertexBuffer(this._device);
		}

		#region Render

		public override void Render(Device device)
		{
			// A hidden plane draws neither its quad nor its label.
			if(!Visible)
				return;
			

			device.VertexFormat = CustomVertex.PositionNormalColored.Format;
			device.Transform.World = _worldMatrix;
			
			if(_selected == true)
			{
				device.Material	= _selMaterial;
			}else{
				device.Material	= _material;
			}

			if(_vertexBuffer == null)
			{
				CreateVertexBuffer(device);
			}
			if(_vertexBuffer != null )
			{
				device.SetStreamSource(0,_vertexBuffer,0);
				// A strip of 4 triangles consumes 4 + 2 = 6 vertices, matching the six corner
				// points.
				device.DrawPrimitives(PrimitiveType.TriangleStrip,0 , 4);
			}
			//If we want the label
			if(_label != null )
			{
				_label.Render(device);
			}
		}

		#endregion
		#region BoundingSphere /IntersectTest

		/// <summary>
		/// Recomputed from the buffer on each call rather than read from _objectCenter and
		/// _objectRadius.
		/// </summary>
		public override float GetBoundingSphere(Device device , out Vector3 center, bool selectedOnly)
		{
			if(_vertexBuffer == null)
			{
				CreateVertexBuffer(device);
			}
			float radius	= 0;
			center		= new Vector3();
			if(_vertexBuffer != null )
			{
				radius = Geometry.ComputeBoundingSphere(_vertexBuffer.Lock(0,LockFlags.None) , CustomVertex.PositionNormalColored.Format,out center);
				_vertexBuffer.Unlock();
			}
			return radius;
		}

		protected override int CheckIntersect(Vector3 rayPosition , Vector3 rayDirection)
		{
			int count = 0;
			CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])_vertexBuffer.Lock(0,LockFlags.None);
			// Only the first four corners are used: the loop tests triangles (0,1,2) and (0,2,3),
			// a fan covering the square, returns 1 on the first hit and -1 otherwise, and the
			// finally block unlocks on either path.
			count 				= 4;//numPoints
			IntersectInformation intersectInfo	= new IntersectInformation();
			try
			{
			for(int i = 0;i < count - 2;i++)
			{
				bool intersect   = Geometry.IntersectTri(vertices[0].Position,vertices[i+1].Position ,vertices[i  + 2].Position,rayPosition,rayDirection,out intersectInfo);
				if(intersect)
				{
					return 1;
				}
			}
			}
			finally
			{
				_vertexBuffer.Unlock();
			}
			return -1;
		}

		#endregion
		
		protected override void ReCreate()
		{
			// Materials, corners, buffer and label offset are all recreated from the current plane
			// data.
			if(this._device != null && this._originalObject != null )
			{
				Create(_device ,_originalObject);
			}
		}

		protected void _originalObject_PropertyChanged(IBindingSource source, string path, EventArgs args)
		{
			// Rebuilt before the change is raised, so listeners see the new geometry.
			ReCreate();
			RaiseChangedEvent("Plane object", EventArgs.Empty);
		}

		/// <summary>
		/// Releases the buffer and label and stops listening to the plane object.
		/// </summary>
		public override void Dispose()
		{
			if(_vertexBuffer != null)
			{
				_vertexBuffer.Dispose();
			}
			if(_label != null )
			{
				_label.Dispose();
			}
			if(_originalObject is BindingSource)
			{
				((BindingSource)_originalObject).PropertyChanged -=  new ChangedEventHandler(_originalObject_PropertyChanged);
			}
		}
	}
}
