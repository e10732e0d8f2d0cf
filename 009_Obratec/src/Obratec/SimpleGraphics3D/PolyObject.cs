/*
 * Turns an IObject3D, a list of polygons of points with normals, into a Direct3D vertex buffer and
 * draws it as line strips, with per-point hiding, ray picking and bounding-sphere queries. The
 * buffer holds one PositionNormalColored vertex per point, written polygon after polygon, so a
 * polygon's first vertex sits at the sum of the earlier polygons' counts; Render and
 * CheckIntersect recompute these offsets by walking the same polygons in the same order. Instances
 * come from CreateObject, which runs Create to build the materials and buffer. The buffer is
 * rebuilt on device reset, on the source's PropertyChanged, and when Render or GetBoundingSphere
 * finds it missing.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obratec.Coordinates;
using Obratec.DataBinding;
using System.Drawing;
using Obratec.Logging;

namespace Obratec.SimpleGraphics3D
{
    [Serializable]
    public class PolyObject : ViewableObject, IColorable
    {
        [NonSerializedAttribute]
        private static Log vtkLog;

        /// <summary>
        /// The geometry source; its polygon and point order defines the vertex layout.
        /// </summary>
        private IObject3D _originalObject;
        VertexBuffer _vertexBuffer;
        Material _material;
        Material _selMaterial;
        /// <summary>
        /// Number of vertices in the buffer, summed over all polygons; Render stops drawing once
        /// its running offset reaches it.
        /// </summary>
        int _totalPoints;

        /// <summary>
        /// Private, so instances are made through CreateObject. A BindingSource source is
        /// subscribed here so that its edits rebuild the buffer; Dispose removes the handler.
        /// </summary>
        private PolyObject(Device device, IObject3D objectData)
            : base(device)
        {
            _originalObject = objectData;
            _color = Color.Red;

            if (_originalObject is BindingSource)
            {
                ((BindingSource)_originalObject).PropertyChanged += new ChangedEventHandler(_originalObject_PropertyChanged);
            }
        }

        static PolyObject()
        {
            vtkLog = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        }
        #region Properties Definition

        public override Color ObjectColor
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                // Only the unselected material follows the new color; vertex colors already
                // written into the buffer keep the color from the last CreateVertexBuffer. The
                // setter relies on Create having made _material.
                _material.Specular = _material.Emissive = _material.Diffuse = _material.Ambient = _color;
                RaiseChangedEvent("View object", EventArgs.Empty);
            }
        }

        public override object OriginalObject
        {
            get { return _originalObject; }
        }
        #endregion

        public static PolyObject CreateObject(Device device, IObject3D objectData, string name)
        {
            // The constructor subscribes to the source before Create runs; if Create throws, the
            // error is logged and null is returned, so callers must check the result.
            PolyObject objObject = new PolyObject(device, objectData);
            try
            {
                objObject.Create(device, objectData);
                objObject.Name = name;
            }
            catch(Exception e)
            {
                vtkLog.Error("Exception Caught: ", e);
                objObject = null;
            }

            return objObject;
        }

        protected void Create(Device device, IObject3D objectData)
        {
            // Both materials set all four components to one color, so selected and unselected
            // drawing differ only by _color versus _selColor.
            _material = new Material();
            _material.Specular = _material.Emissive = _material.Diffuse = _material.Ambient = _color;
            _selMaterial = new Material();
            _selMaterial.Specular = _selMaterial.Emissive = _selMaterial.Diffuse = _selMaterial.Ambient = _selColor;
            CreateVertexBuffer(device);
            // Runs after CreateVertexBuffer so the label is placed from the freshly computed
            // center and radius.
            _label.AutoOffset(_objectCenter, _objectRadius);
        }

        void RestoreDeviceObjects(object sender, EventArgs e)
        {
            // Skips Dispose on a buffer that is already disposed, then rebuilds on the device that
            // raised the event.
            if((_vertexBuffer != null) && (!_vertexBuffer.Disposed))
            {
                _vertexBuffer.Dispose();
            }

            CreateVertexBuffer((Device)sender);
        }

        void FindTotalNumberofPoints()
        {
            // For polygons of 4 and 3 points the total is 7, which sizes the buffer.
            _totalPoints = 0;
            for(int iSection = 0; iSection < _originalObject.Count; iSection++)
            {
                IPolygon3D poly = _originalObject[iSection];
                _totalPoints += poly.Count;
            }
        }

        protected void CreateVertexBuffer(Device device)
        {
            if(_vertexBuffer != null)
            {
                _vertexBuffer.Dispose();
                _vertexBuffer = null;
            }

            // The color is read once, so every vertex gets the same packed ARGB value.
            int iColor = _color.ToArgb();
            FindTotalNumberofPoints();
            try
            {
                // With no points no buffer is made, _vertexBuffer stays null, and neither the
                // bounds nor the world matrix are updated.
                if(_totalPoints > 0)
                {
                    VertexBuffer vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), _totalPoints, device, Usage.None, CustomVertex.PositionNormalColored.Format, Pool.Managed);

                    // Locking from offset 0 returns the vertex array to fill; it is unlocked
                    // before the buffer is drawn or locked again.
                    CustomVertex.PositionNormalColored[] pArray = (CustomVertex.PositionNormalColored[])vertexBuffer.Lock(0, LockFlags.None);
                    // The index runs on across polygons, which produces the back-to-back layout
                    // that Render and CheckIntersect expect.
                    int index = 0;

                    for(int iSection = 0; iSection < _originalObject.Count; iSection++)
                    {
                        IPolygon3D poly = _originalObject[iSection];
                        foreach(INormalPoint3D p in poly)
                        {
                            // Double-precision locations and normals are narrowed to float for
                            // Direct3D.
                            Vector3 v = new Vector3((float)p.Location.X, (float)p.Location.Y, (float)p.Location.Z);
                            pArray[index].Position = v;
                            pArray[index].Normal = new Vector3((float)p.Normal.X, (float)p.Normal.Y, (float)p.Normal.Z);
                            pArray[index].Color = iColor;
                            index++;
                        }
                    }

                    vertexBuffer.Unlock();
                    _vertexBuffer = vertexBuffer;
                    if(_vertexBuffer != null)
                    {
                        CalculateObjectCenterAndRadius();
                    }

                    // Setup the Loaded object initial position
                    SetWorlMatrix();
                }
            }
            catch(Exception e)
            {
                // Failures are logged and passed on; CreateObject catches them and returns null.
                vtkLog.Error("Exception Caught: ", e);
                throw e;
            }
        }

        protected override void CalculateObjectCenterAndRadius()
        {
            _objectRadius = 0;
            try
            {
                // Locking with size 0 covers the whole buffer; the finally block releases the lock
                // even when the sphere computation throws.
                _objectRadius = Geometry.ComputeBoundingSphere(_vertexBuffer.Lock(0, 0),
                                         CustomVertex.PositionNormalColored.Format, out _objectCenter);
            }
            finally
            {
                _vertexBuffer.Unlock();
            }

            // The center and radius are logged on each rebuild.
            string strCenter = _objectCenter.X.ToString() + " ; " +
                        _objectCenter.Y.ToString() + " ; " + _objectCenter.Z.ToString();
            string informMsg = "Ply " + Name + " center( " + strCenter + ") Radius: (" +
                        _objectRadius + ")";
            vtkLog.Info(informMsg);
        }

        public VertexBuffer GetVertexBuffer()
        {
            return _vertexBuffer;
        }

        protected override void device_DeviceLost(object sender, EventArgs e)
        {
            // The buffer is dropped on device loss and rebuilt by device_DeviceReset or, failing
            // that, by the next Render.
            if(_vertexBuffer != null)
            {
                _vertexBuffer.Dispose();
                _vertexBuffer = null;
            }
        }

        protected override void device_DeviceReset(object sender, EventArgs e)
        {
            CreateVertexBuffer(_device);
        }

        public override void Render(Device device)
        {
            if(!Visible)
            {
                return;
            }

            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.Transform.World = _worldMatrix;

            // Enable anti-aliased lines
            device.RenderState.AntiAliasedLineEnable = true;

            // The selection material replaces the normal one for the whole draw.
            if(_selected)
            {
                device.Material = _selMaterial;
            }
            else
            {
                device.Material = _material;
            }

            if(_vertexBuffer == null)
            {
                CreateVertexBuffer(device);
            }

            // Push the objects back slightly in the z-buffer
            device.RenderState.DepthBias = 7f;

            // Draw the displayed runs of each polygon as line strips
            if(_vertexBuffer != null)
			{
                // cPos is the vertex offset of the current run in the buffer; it advances over
                // drawn and hidden points alike and across all polygons, so it tracks the layout
                // made by CreateVertexBuffer.
                int cPos = 0;
                int cCount = 0;
                foreach(IPolygon3D poly in _originalObject)
                {
                    // Each pass over the polygon takes one run of displayed points, then one run
                    // of hidden ones. A point counts as displayed unless it is an IDisplayable
                    // whose Displaying is false.
                    int s = 0;
                    int e;
                    while(s < poly.Count)
                    {
                        cCount = 0;
                        for(e = s; e < poly.Count; e++)
                        {
                            IDisplayable gObject = poly[e] as IDisplayable;
                            if((gObject != null) && (!gObject.Displaying))
                            {
                                break;
                            }

                            cCount++;
                        }

                        s = e;
                        // A run of n points that ends the polygon draws n - 1 segments; a run cut
                        // short by a hidden point draws n segments, so the strip also reaches that
                        // first hidden vertex. For a 5-point polygon with point 3 hidden, points
                        // 0-2 draw 3 segments from offset 0 to vertex 3, point 3 is skipped, and
                        // point 4 alone ends the polygon with a count of 0.
                        if(cCount > 0 && cPos < _totalPoints)
                        {
                            device.SetStreamSource(0, _vertexBuffer, 0);
                            if(e == poly.Count)
                            {
                                device.DrawPrimitives(PrimitiveType.LineStrip, cPos, cCount - 1);
                            }
                            else
                            {
                                device.DrawPrimitives(PrimitiveType.LineStrip, cPos, cCount);
                            }
                        }

                        cPos += cCount;
                        cCount = 0;
                        // This second loop counts the hidden run that follows, only so that s and
                        // cPos skip over it.
                        for(e = s; e < poly.Count; e++)
                        {
                            IDisplayable gObject = poly[e] as IDisplayable;
                            if((gObject == null) || (gObject.Displaying))
                            {
                                break;
                            }

                            cCount++;
                        }

                        s = e;
                        cPos += cCount;
                    }
                }
			}

            if(_label != null)
            {
                _label.Render(device);
            }

            // Reset the depth bias before we exit.
            device.RenderState.DepthBias = 0f;
		}
		
		public override float GetBoundingSphere(Device device, out Vector3 center, bool selectedOnly)
		{
            // The buffer may be missing after device loss and is rebuilt here; an object with no
            // points still has none, which gives radius 0 and a zero center.
            if(_vertexBuffer == null)
            {
                CreateVertexBuffer(device);
            }

            float radius = 0;
            center = new Vector3();
            if(_vertexBuffer != null)
            {
                // Computed afresh from the buffer's raw positions, so the sphere is in object
                // coordinates, without the world matrix.
                radius = Geometry.ComputeBoundingSphere(_vertexBuffer.Lock(0, 0),
                     CustomVertex.PositionNormalColored.Format, out center);
                _vertexBuffer.Unlock();
            }

            return radius;
		}
		
		protected override int CheckIntersect(Vector3 rayPosition, Vector3 rayDirection)
		{
            // Ray/Polyhedron intersection
            IPolygon3D poly;
            int length;
            int tCount = 0;
            // Requires a built buffer; vertices are addressed with the same back-to-back polygon
            // offsets as in Render.
            CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])_vertexBuffer.Lock(0,0);

            try
            {
                // Get a test pick ray and test if it intersects the polyhedron triangles
                for(int iSection = 0; iSection < _originalObject.Count; iSection++)
                {
                    poly = _originalObject[iSection];
                    length = poly.Count;

                    IntersectInformation intersectInfo = new IntersectInformation();
                    // Each polygon is split into a fan around its first vertex: a 4-point polygon
                    // at offset 0 yields triangles (0,1,2) and (0,2,3). Polygons with fewer than
                    // three points give no triangles.
                    for(int k = tCount; k < tCount + length - 2; k++)
                    {
                        if(Geometry.IntersectTri(vertices[tCount].Position, vertices[k + 1].Position,
                            vertices[k + 2].Position, rayPosition, rayDirection, out intersectInfo))
                        {
                            // 1 means a hit and -1 a miss; returning from inside try still runs
                            // the finally block, so the buffer is unlocked.
                            return 1;
                        }
                    }

                    // tCount moves to the next polygon's first vertex, matching the buffer layout.
                    tCount += length;
                }
            }
            finally
            {
                _vertexBuffer.Unlock();
            }

            return -1;
		}

        protected override void ReCreate()
        {
            // Create rebuilds both materials and the buffer, so a color set through ObjectColor is
            // carried into the new vertices.
            if((_device != null) && (_originalObject != null))
            {
                Create(_device, _originalObject);
            }
        }

        protected void _originalObject_PropertyChanged(IBindingSource source, string path, EventArgs args)
        {
            // The rebuild comes first so listeners of the change event see the new geometry.
            ReCreate();
            RaiseChangedEvent("Poly object", EventArgs.Empty);
        }

        public override void Dispose()
        {
            base.Dispose();

            if(_vertexBuffer != null)
            {
                _vertexBuffer.Dispose();
                _vertexBuffer = null;
            }

            if(_label != null)
            {
                _label.Dispose();
                _label = null;
            }

            if(_originalObject != null)
            {
                // A new delegate for the same instance and method compares equal to the one added
                // in the constructor, so this removes it.
                if(_originalObject is BindingSource)
                {
                    ((BindingSource)_originalObject).PropertyChanged -= new ChangedEventHandler(_originalObject_PropertyChanged);
                }
                _originalObject = null;
            }
		}
    }
}
