/*
 * Turns an IMeshObject's shape and dimensions into a Direct3D box, cylinder or sphere mesh that
 * the scene can render, pick and frame. Create throws away any old mesh and builds the new one
 * with its materials. It then derives the bounding sphere, world matrix and label offset in that
 * order, each using the one before. When the source is a BindingSource, its PropertyChanged event
 * rebuilds the mesh through ReCreate, and Dispose removes that handler along with the mesh and
 * label.
 */
using System;
using System.Drawing;
using Obratec.DataBinding;
using Obratec.Logging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Reflection;

namespace Obratec.SimpleGraphics3D
{
    public class AutoMesh : ViewableObject
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        [NonSerialized()]
        private static Log vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
        private Mesh _mesh = null;
        private Material[] _meshMaterials = null;
        private Texture[] _meshTextures = null;
        private Material _selMaterial;
        private IMeshObject _originalObject = null;

        private AutoMesh(Device device, IMeshObject meshObj) : base(device)
        {
            _originalObject = meshObj;
            // Starts as a zero matrix until Create's SetWorlMatrix call sets the real one.
            _worldMatrix = Matrix.Zero;
            if(_originalObject is Obratec.DataBinding.BindingSource)
            {
                (_originalObject as Obratec.DataBinding.BindingSource).PropertyChanged += new Obratec.DataBinding.ChangedEventHandler(_originalObject_PropertyChanged);
            }
        }

        /// <summary>
        /// Callers must check for null: any exception from Create is logged, and the half-built
        /// object is disposed.
        /// </summary>
        public static AutoMesh CreateObject(Device device, IMeshObject meshObj)
        {
            AutoMesh autoMesh = new AutoMesh(device, meshObj);
            try
            {
                autoMesh.Create(device, meshObj);
                autoMesh.Name = meshObj.Name;
            }
            catch(Exception ux)
            {
                vtkLog.Error(ux.Message);
                autoMesh.Dispose();
                autoMesh = null;
            }
            return autoMesh;
        }

        public override Color ObjectColor
        {
            get{return _color;}
            // Writes into the first material, so Create must have run first; the event lets views
            // redraw.
            set
            {
                _color = value;
                _meshMaterials[0].Ambient = _color;
                _meshMaterials[0].Diffuse = _color;
                base.RaiseChangedEvent("View object", new EventArgs());
            }
        }

        public override object OriginalObject
        {
            get
            {
                return _originalObject;
            }
        }

        public void Create(Device device, IMeshObject meshObj)
        {
            if (_mesh != null && !_mesh.Disposed)
            {
                _mesh.Dispose();
            }
            Microsoft.DirectX.Vector3 dimension = new Vector3((float)meshObj.Dimension.X, (float)meshObj.Dimension.Y, (float)meshObj.Dimension.Z);
            
            // Dimension is converted to float above, and only the shape type picks the builder.
            if(meshObj.Type == MeshType.Box)
                _mesh = CreateBoxMesh(device, dimension);
            else if(meshObj.Type == MeshType.Cylinder)
                _mesh = CreateCylinderMesh(device, dimension);
            else if(meshObj.Type == MeshType.Sphere)
                _mesh = CreateSphereMesh(base._device, dimension);

            CalculateObjectCenterAndRadius();
            SetWorlMatrix();
            // The label offset needs the center and radius computed just above.
            _label.AutoOffset(_objectCenter, _objectRadius);
        }

        private Mesh CreateBoxMesh(Device device, Microsoft.DirectX.Vector3 d)
        {
            Mesh retMesh = null;
            if (device != null)
            {
                // Box edges take the full dimensions, so (2,4,6) gives a 2 x 4 x 6 box; the
                // selection material takes _selColor here.
                retMesh = Mesh.Box(device, d.X, d.Y, d.Z);
                _meshTextures = new Texture[1];
                this._meshMaterials = new Material[1];
                this._meshMaterials[0].Ambient = this._color;
                this._meshMaterials[0].Diffuse = this._color;
                this._selMaterial = new Material();
                this._selMaterial.Ambient = this._selMaterial.Diffuse = this._selMaterial.Emissive
                    = this._selMaterial.Specular = this._selColor;
            }
            return retMesh;

        }

        private Mesh CreateSphereMesh(Device device, Microsoft.DirectX.Vector3 d)
        {
            Mesh retMesh = null;
            if (device != null)
            {
                // Only X is used: the radius is half of it, with 10 slices and 3 stacks.
                retMesh = Mesh.Sphere(device, d.X / 2.0f, 10, 3);
                _meshTextures = new Texture[1];
                this._meshMaterials = new Material[1];
                this._meshMaterials[0].Ambient = this._color;
                this._meshMaterials[0].Diffuse = this._color;

            }
            return retMesh;

        }

        private Mesh CreateCylinderMesh(Device device, Microsoft.DirectX.Vector3 d)
        {
            Mesh retMesh = null;
            if (device != null)
            {
                // X and Y are the diameters of the two ends and Z is the length, so (2,4,6) gives
                // radii 1 and 2 and length 6, with 20 slices and 2 stacks. The material starts
                // white rather than _color.
                retMesh = Mesh.Cylinder(device, d.X / 2.0f, d.Y / 2.0f, d.Z, 20, 2);
                _meshTextures = new Texture[1];
                this._meshMaterials = new Material[1];
                this._meshMaterials[0].Ambient = Color.White;
                this._meshMaterials[0].Diffuse = Color.White;

            }
            return retMesh;

        }


        protected override void CalculateObjectCenterAndRadius()
        {
            _objectRadius = 0;
            if (_mesh != null)
            {
                // A lock size of 0 covers the whole vertex buffer; the resulting sphere is in
                // model space, before the world matrix.
                using (VertexBuffer vb = _mesh.VertexBuffer)
                {
                    using (GraphicsStream gs = vb.Lock(0, 0, 0))
                    {
                        try
                        {
                            _objectRadius = Geometry.ComputeBoundingSphere(gs, _mesh.NumberVertices, _mesh.VertexFormat,
                                out _objectCenter);
                        }
                        finally
                        {
                            //unlock when finished (inside of a finally block=
                            vb.Unlock();
                        }
                    }
                }
            }
        }

        public override void Render(Device device)
        {
            if (!_visible) return;
            device.Transform.World = _worldMatrix;

            // One material per subset; when the object is selected, every subset uses the
            // selection material instead.
            for (int i = 0; i < this._meshMaterials.Length; i++)
            {
                if (this._selected)
                {
                    device.Material = _selMaterial;
                }
                else
                {
                    device.Material = this._meshMaterials[i];
                }
                this._mesh.DrawSubset(i);
            }

            if(_label != null)
                this._label.Render(device);
        }

        /// <summary>
        /// Gives the sphere in world space: the model center goes through the world matrix and the
        /// radius is multiplied by _scale, so radius 1.5 at scale 2 gives 3.
        /// </summary>
        public override float GetBoundingSphere(Device device, out Vector3 center, bool selectedOnly)
        {
            float radius = 0;
            GraphicsStream gstream = _mesh.VertexBuffer.Lock(0, 0, LockFlags.NoSystemLock);
            radius = Geometry.ComputeBoundingSphere(gstream, _mesh.NumberVertices, _mesh.VertexFormat,
                out center);
            _mesh.VertexBuffer.Unlock();
            gstream.Close();
            center = Vector3.TransformCoordinate(center, _worldMatrix);
            radius = radius * _scale;
            return radius;

        }

        protected override int CheckIntersect(Vector3 rayPosition, Vector3 rayDirection)
        {
            // Check if any of the bounding volumes were hit.
            IntersectInformation u;
            // Returns 1 on a hit and -1 otherwise; the ray goes to Mesh.Intersect as given,
            // against the mesh's own vertex data.
            if (_mesh.Intersect(rayPosition, rayDirection, out u))
                return 1;

            return -1;
        }

        public override void Dispose()
        {
            if (_mesh != null)
            {
                _mesh.Dispose();
                _mesh = null;
            }
            if (_label != null)
            {
                _label.Dispose();
                _label = null;
            }
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in the constructor.
            if(_originalObject is Obratec.DataBinding.BindingSource)
            {
                (_originalObject as Obratec.DataBinding.BindingSource).PropertyChanged -= new Obratec.DataBinding.ChangedEventHandler(_originalObject_PropertyChanged);
            }

            System.GC.SuppressFinalize(this);
        }

        protected override void ReCreate()
        {
            if (_device != null && _originalObject != null)
            {
                this.Create(_device, _originalObject);
            }
        }

        /// <summary>
        /// Any property change on the source rebuilds the whole mesh, then tells listeners that the
        /// view object changed.
        /// </summary>
        protected void _originalObject_PropertyChanged(IBindingSource source, string path, EventArgs args)
        {
            this.ReCreate();
            base.RaiseChangedEvent("Autunesh object", new EventArgs());
        }
    }
}
