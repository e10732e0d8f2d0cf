/*
 * Builds a Direct3D text mesh from an ITextObject's font and string and draws it, with separate
 * materials for normal and selected states, picking through the mesh, and a bounding sphere from
 * its vertices. Create makes the mesh with the current deviation and extrusion, and it runs again
 * whenever either setting changes or a BindingSource source raises PropertyChanged. The world
 * matrix comes from the base, is then turned 180 degrees for mirrored orientations, and the label
 * shares it. Instances are made only through CreateObject.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obratec.Coordinates;
using System.Drawing;
using System.Drawing.Drawing2D;
using Obratec.DataBinding;
using Matrix = Microsoft.DirectX.Matrix;

namespace Obratec.SimpleGraphics3D
{
    public class TextMesh : ViewableObject
    {
        protected GlyphMetricsFloat[] _glyph;
        protected ITextObject _originalObject;
        protected Mesh _mesh;
        protected Material _material;
        protected Material _selMaterial;

        /// <summary>
        /// Passed to Mesh.TextFromFont as the allowed deviation of the curved outlines; 0.001 by
        /// default.
        /// </summary>
        protected float _deviation;
        /// <summary>
        /// Passed to Mesh.TextFromFont as the depth of the text; the default is 0.
        /// </summary>
        protected float _extrusion;

        private TextMesh(Device device, ITextObject textobj) : base(device)
        {
            _originalObject = textobj;
            _color = Color.Red;
            _name = textobj.Name;
            _deviation = 0.001f;
            _extrusion = 0;
            // All zeros until Create calls SetWorlMatrix; Render draws only once the mesh exists,
            // and the mesh is made just before that call.
            _worldMatrix = Matrix.Zero;

            if(_originalObject is BindingSource)
                ((BindingSource)_originalObject).PropertyChanged += new ChangedEventHandler(_originalObject_PropertyChanged);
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
                _material.Specular = _material.Emissive = _material.Diffuse = _material.Ambient = _color;
                RaiseChangedEvent("View object", EventArgs.Empty);
            }
        }

        public override object OriginalObject
        {
            get { return _originalObject; }
        }

        #endregion

        public static TextMesh CreateObject(Device device, ITextObject textobj)
        {
            // An exception from Create is rethrown, so this method never returns null.
            TextMesh objObject = new TextMesh(device, textobj);
            try
            {
                objObject.Create(device);
            }
            catch(Exception e)
            {
                objObject = null;
                throw e;
            }

            return objObject;
        }

        protected virtual void Create(Device device)
        {
            // Without a source there is nothing to build, and any earlier mesh stays as it was.
            if(_originalObject == null)
            {
                return;
            }

            System.Drawing.Font font = _originalObject.TextFont;
            string text = _originalObject.Text;
            // Blank text leaves _mesh and the materials null; Render skips drawing then, but later
            // picking or bounds calls depend on them.
            if(text.Trim() == "")
            {
                return;
            }

            // The materials are made fresh on each run, from the current _color and _selColor.
            _material = new Material();
            _material.Specular = _material.Emissive = _material.Diffuse = _material.Ambient = _color;
            _selMaterial = new Material();
            _selMaterial.Specular = _selMaterial.Emissive = _selMaterial.Diffuse = _selMaterial.Ambient = _selColor;

            _glyph = new GlyphMetricsFloat[text.Length];
            // The per-character metrics returned by the call replace the array allocated just
            // before.
            _mesh = Mesh.TextFromFont(device, font, text, _deviation, _extrusion,
                out _glyph);

            // Setup the Loaded object initial position
            SetWorlMatrix();
            // The label offset uses _objectCenter and _objectRadius as they stand after
            // SetWorlMatrix.
            _label.AutoOffset(_objectCenter, _objectRadius);
        }

        public float Deviation
        {
            set
            {
                // Negative values throw and zero is accepted. A valid value rebuilds the mesh at
                // once, before listeners are told.
                if(value < 0)
                {
                    throw new ArgumentException("[deviation] value should be greater than 0.");
                }

                _deviation = value;
                Create(_device);
                RaiseChangedEvent("Text object", EventArgs.Empty);
            }
            get
            {
                return _deviation;
            }
        }
        public float Extrusion
        {
            set
            {
                // Same rule as Deviation: negatives throw, zero is accepted, and the mesh is
                // rebuilt immediately.
                if(value < 0)
                {
                    throw new ArgumentException("[extrusion] value should be greater than 0.");
                }

                _extrusion = value;
                Create(_device);
                RaiseChangedEvent("Text object", EventArgs.Empty);
            }
            get
            {
                return _extrusion;
            }
        }

        protected override void CalculateObjectCenterAndRadius()
        {
            _objectRadius = 0;
            // Locks the whole mesh vertex buffer and computes the sphere over NumberVertices
            // vertices in the mesh's own vertex format; the finally block unlocks even if the
            // computation throws.
            using(VertexBuffer vb = _mesh.VertexBuffer)
            {
                using(GraphicsStream vertexData = vb.Lock(0, 0, 0))
                {
                    try
                    {
                        _objectRadius = Geometry.ComputeBoundingSphere(vertexData, _mesh.NumberVertices,
                                                 _mesh.VertexFormat, out _objectCenter);
                    }
                    finally
                    {
                        vb.Unlock();
                    }
                }
            }
        }

        protected override void ReCreate()
        {
            if((_device != null) && (_originalObject != null))
            {
                Create(_device);
            }
        }

        protected void _originalObject_PropertyChanged(IBindingSource source, string path, EventArgs args)
        {
            if(_originalObject != null)
            {
                // The rebuild comes first so listeners of the change event see the new mesh.
                ReCreate();
                RaiseChangedEvent("Text object", EventArgs.Empty);
            }
        }

        public override void Render(Device device)
        {
            // Blank or missing text leaves _mesh null, so nothing, including the label, is drawn.
            if(_visible && _mesh != null)
            {
                device.Transform.World = _worldMatrix;
                if(_selected)
                {
                    device.Material = _selMaterial;
                }
                else
                {
                    device.Material = _material;
                }

                // The subset is drawn twice, once culling clockwise triangles and once with no
                // culling. CullMode is left at None afterwards, so later draws on the device start
                // from that state.
                device.RenderState.CullMode = Cull.Clockwise;
                _mesh.DrawSubset(0);
                device.RenderState.CullMode = Cull.None;
                _mesh.DrawSubset(0);
                if(_label != null)
                {
                    _label.Render(device);
                }
            }
        }

        protected override void SetWorlMatrix()
        {
            // lock(this) keeps the matrix and the label's copy of it in step if this runs on more
            // than one thread; the change event is raised after the lock is released.
            lock(this)
            {
                base.SetWorlMatrix();

                Matrix t = Matrix.Identity;
                // A negative X on _rightHand turns the text 180 degrees about Y; otherwise a
                // negative Y turns it about X. X is checked first, so when both are negative only
                // the Y-axis turn is applied.
                if(_rightHand.X < 0)
                {
                    t = Matrix.RotationY((float)Math.PI);
                }
                else if(_rightHand.Y < 0)
                {
                    t = Matrix.RotationX((float)Math.PI);
                }

                // With Direct3D's row-vector convention, t * world applies the flip in object
                // space before the base transform.
                _worldMatrix = t * _worldMatrix;

                if(_label != null)
                {
                    _label.SetWorldMatrix(_worldMatrix);
                }
            }

            RaiseChangedEvent("View object", EventArgs.Empty);
        }

        public override float GetBoundingSphere(Device device, out Vector3 center, bool selectedOnly)
        {
            // NoSystemLock locks without taking the system-wide lock; the center and radius come
            // out in mesh coordinates.
            GraphicsStream vertexData = _mesh.VertexBuffer.Lock(0, 0, LockFlags.NoSystemLock);
            float radius = Geometry.ComputeBoundingSphere(vertexData, _mesh.NumberVertices,
                                     _mesh.VertexFormat, out center);
            _mesh.VertexBuffer.Unlock();
            vertexData.Close();

            return radius;
        }

        protected override int CheckIntersect(Vector3 rayPosition, Vector3 rayDirection)
        {
            // The ray is passed to the mesh unchanged; 1 means a hit and -1 a miss, as in
            // PolyObject.
            if(_mesh.Intersect(rayPosition, rayDirection))
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        public override void Dispose()
        {
            // Releases the mesh and the source subscription, then suppresses finalization.
            if(_mesh != null)
            {
                _mesh.Dispose();
            }
            if(_originalObject is BindingSource)
                ((BindingSource)_originalObject).PropertyChanged -= new ChangedEventHandler(_originalObject_PropertyChanged);

            System.GC.SuppressFinalize(this);
        }
    }
}
