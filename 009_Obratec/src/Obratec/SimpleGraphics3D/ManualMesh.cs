/*
 * Loads a mesh, its materials and its textures from the X file named by an IMeshObject, and draws
 * it one subset per material. CreateObject builds the instance and runs Create. Create resolves
 * the path, loads and optimizes the mesh, copies materials, loads textures and adds normals if
 * they are missing, then sets the bounding sphere, world matrix and label offset. While the source
 * object is a BindingSource, its change event reloads the mesh from its current file name. Dispose
 * unhooks that event and frees the mesh, textures and label. GetOptimizedMesh is a separate static
 * helper that returns an optimized, compressed X file in memory.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
    public class ManualMesh : ViewableObject
    {
        #region PRIVATE MEMMBERS
        private Mesh _mesh;
        /// <summary>
        /// meshMaterials and meshTextures are parallel arrays indexed by subset number; a texture
        /// entry stays null when its material names no texture file.
        /// </summary>
        Material[] meshMaterials;
        Texture[] meshTextures;
        /// <summary>
        /// A single material built from the selection colour, used for every subset while the
        /// object is selected.
        /// </summary>
        private Material _selMaterial;
        #endregion
        private IMeshObject _originalObject;

        private ManualMesh(Device device, IMeshObject meshObj) : base(device)
        {
            _originalObject = meshObj;
            // The world matrix stays zero until Create calls SetWorlMatrix.
            _worldMatrix = Matrix.Zero;
            if( _originalObject is Obratec.DataBinding.BindingSource)
            {
                ((Obratec.DataBinding.BindingSource)_originalObject).PropertyChanged +=
                    new Obratec.DataBinding.ChangedEventHandler(_originalObject_PropertyChanged);
            }
        }

        #region PROTECTED MEMBERS
        /// <summary>
        /// The setter only stores the colour; it does not rebuild materials, so rendered colours
        /// still come from the file.
        /// </summary>
        public override Color ObjectColor 
        {
            get 
            {
                return _color;
            }
            set 
            {
                _color = value;
            }
        }

        public override object OriginalObject 
        {
            get { return _originalObject; }
        }

        public static ManualMesh CreateObject(Device device, IMeshObject meshObj)
        {
            // Create instance of manualObject with provided IMeshObject
            ManualMesh mO = new ManualMesh(device, meshObj);
            // On any failure the half-built instance is disposed before the exception is thrown
            // again. The name is set only after Create succeeds.
            try
            {
                // Create the mesh for provided file in device
                mO.Create(device, meshObj.FileName);
                // Set a name for the object
                mO.Name = meshObj.Name;
            }
            catch(Exception ee)
            {
                mO.Dispose();
                mO = null;
                
                throw ee;
            }
            return mO;
        }

        public void Create(Device device, String fileName)
        {
            // The old mesh and textures are released first so that a reload through ReCreate does
            // not keep them alive.
            _mesh?.Dispose();
            DisposeTextures();

            ExtendedMaterial[] materials = null;			
			Microsoft.DirectX.GraphicsStream adjacency;			
			string path, file;

			FileLocator.SeperatePath(fileName, out file, out path);
			if(path.Length == 0)
				path = Directory.GetCurrentDirectory();

			// A bare file name is resolved against the current directory; for example, "tool.x"
			// becomes "<current directory>\tool.x".
			fileName = String.Format("{0}\\{1}", path, file);
			if(!File.Exists(fileName))
				throw new Exception( String.Format("Could not locate X file: {0}", fileName) );
			try
			{
				// Create the mesh from provided file name
				// Load the mesh from the specified file
				_mesh = Mesh.FromFile( fileName, MeshFlags.Managed, device, out adjacency, out materials );
				// The adjacency data returned by FromFile is required for this in-place
				// reordering.
				_mesh.OptimizeInPlace(MeshFlags.OptimizeCompact | MeshFlags.OptimizeVertexCache, adjacency);

				meshTextures = new Texture[materials.Length];
				meshMaterials = new Material[materials.Length];
			
				// Selection material is default one
				_selMaterial = new Material();
				_selMaterial.Ambient = _selMaterial.Emissive = _selMaterial.Diffuse = _selMaterial.Specular = _selColor;

				// The color in the XFile may be darkened, need to extract and increase the intensity
				for( int i=0; i < materials.Length; i++)
				{
					meshMaterials[i] = materials[i].Material3D;
					// Copying Diffuse into Ambient makes ambient light show the diffuse colour.
					meshMaterials[i].Ambient = meshMaterials[i].Diffuse;
					// Now do the same for the texture
					if( materials[i].TextureFilename !=null)
					{
						// Texture names are resolved relative to the directory of the X file, not
						// the current directory.
						string fullPathTexFile = String.Format("{0}\\{1}", path, materials[i].TextureFilename );
						if(!File.Exists(fullPathTexFile))
							throw new FileLoadException( String.Format("Could not locate texture file : {0}", fullPathTexFile));

						meshTextures[i] = TextureLoader.FromFile(device, fullPathTexFile);
					}
				}
			}
			catch(Exception)
			{
				// Every load failure, including a missing texture, surfaces as this one generic
				// message.
				throw new FileLoadException("Failed loading tool file");
			}
			// Compute the normals if the mesh has none
			if( ( _mesh.VertexFormat & VertexFormats.Normal ) == 0 )
			{
				// Lighting needs normals. The mesh is cloned with a normal component added,
				// normals are computed, and the clone replaces the original.
				Mesh mesh = _mesh.Clone(_mesh.Options.Value, _mesh.VertexFormat | VertexFormats.Normal, device);
				mesh.ComputeNormals();
				_mesh.Dispose();
				_mesh = mesh;
			}

			// The centre and radius must be computed before AutoOffset, because the label position
			// is derived from them.
			CalculateObjectCenterAndRadius();
			SetWorlMatrix();
			_label.AutoOffset(_objectCenter, _objectRadius);
        }

        /// <summary>
        /// The sphere comes from the raw vertex buffer, so its centre is in the mesh's own
        /// coordinates and not in world space.
        /// </summary>
        public override float GetBoundingSphere(Device device, out Vector3 center, bool selectedOnly)
        {
			// Calculate the bounding sphere
            GraphicsStream gstream = _mesh.VertexBuffer.Lock(0, 0, LockFlags.NoSystemLock );
            float radius = Geometry.ComputeBoundingSphere( gstream, _mesh.NumberVertices, _mesh.VertexFormat, out center);
            _mesh.VertexBuffer.Unlock();
            gstream.Close();

            return radius;
        }

        protected override void CalculateObjectCenterAndRadius()
        {
            // The radius is reset first so that a failed computation leaves it at 0.
            _objectRadius = 0;
			using(VertexBuffer vb = _mesh.VertexBuffer)
			{
				using( GraphicsStream gstream = vb.Lock(0, 0, LockFlags.None ) )
				{
					try
					{
						_objectRadius = Geometry.ComputeBoundingSphere( gstream, _mesh.NumberVertices, _mesh.VertexFormat, out _objectCenter);
					}
					finally
					{
						// Unlocking in finally releases the buffer even if the computation throws.
						vb.Unlock();
					}
				}
			}
		}

        /// <summary>
        /// Entries are set to null after disposal, so calling this again does nothing to them; the
        /// array itself is kept.
        /// </summary>
        private void DisposeTextures()
        {
            if (meshTextures == null)
                return;
            for (int i = 0; i < meshTextures.Length; i++)
            {
                if (meshTextures[i] != null)
                {
                    meshTextures[i].Dispose();
                    meshTextures[i] = null;
                }
            }
        }

        /// <summary>
        /// Reloads from the source object's current FileName; it does nothing unless both a device
        /// and a source object are present.
        /// </summary>
        protected override void ReCreate()
        {
            if (_device != null && _originalObject != null)
            {
                Create(_device, _originalObject.FileName);
            }
        }

        // Called from _originalObject (when its internal data has changed)
        // Meshfile may be changed
        protected void _originalObject_PropertyChanged(Obratec.DataBinding.IBindingSource source, String path, EventArgs args)
        {
            // Re-create the mesh
            ReCreate();

			// The event is raised only after the reload, so listeners see the new mesh.
			RaiseChangedEvent("View object", EventArgs.Empty);
        }

		/// <summary>
		/// Resolves the path in the same way as Create, but keeps nothing on the instance.
		/// </summary>
		public static MemoryStream GetOptimizedMesh(Device device, String fileName)
		{						
			string path, file;
			FileLocator.SeperatePath(fileName, out file, out path);
			if(path.Length == 0)
				path = Directory.GetCurrentDirectory();

			fileName = String.Format("{0}\\{1}", path, file);
			if(!File.Exists(fileName))
				throw new Exception( String.Format("Could not locate X file: {0}", fileName) );

			ExtendedMaterial[] materials = null;			
			Microsoft.DirectX.GraphicsStream adjacency;
			MemoryStream ms = new MemoryStream(1000);
			try
			{
				// Create the mesh from provided file name				
				Mesh mesh = Mesh.FromFile( fileName, MeshFlags.Managed, device, out adjacency, out materials );			
				// Optimize returns a new mesh, so the loaded one is disposed and replaced.
				Mesh optimized = mesh.Optimize(MeshFlags.OptimizeCompact | MeshFlags.OptimizeVertexCache, adjacency);
				mesh.Dispose();
				mesh = optimized;
				// Adjacency is regenerated for the optimized mesh, with three entries per face and
				// 0.0001 as the epsilon, before it is saved together with the original materials.
				int[] adja = new int[mesh.NumberFaces*3];
				mesh.GenerateAdjacency(0.0001f, adja);
                mesh.Save(ms, adja, materials, XFileFormat.Compressed);
                ms.Flush();
				mesh.Dispose();
			}
			catch(Exception e)
			{
				// The original exception's message is appended to this one.
				throw new Exception("Failed in optimizing X file " + e.Message);
			}			
			return ms;
		}

        public override void Render(Device device)
        {
			// Render only if visible
			if( !Visible )
				return;

			// Set up the world matrix
			device.Transform.World = _worldMatrix;
            // Meshes are divided into subsets, one for each material. Render them in a loop

            for (int i = 0; i < meshMaterials.Length; i++)
            {
                // Set the material and texture for this subset
                if (_selected)
                {
                    // While the object is selected, every subset uses the same selection material
                    // and the file's materials are ignored.
                    device.Material = _selMaterial;
                }
                else
                {
                    device.Material = meshMaterials[i];
                }

                // Stage 0 gets a texture only when this subset has one.
                if (meshTextures[i] != null)
                {
                    device.SetTexture(0, meshTextures[i]);
                }

                // Draw the mesh subset
                _mesh.DrawSubset(i);
            }

            // The label is drawn after the mesh, and it sets its own world matrix.
            if (_label != null)
            {
                _label.Render(device);
            }
        }

        #endregion

        #region INTERNAL MEMBERS
        /// <summary>
        /// The ray is tested against the mesh vertices as stored. A hit returns 1 and a miss
        /// returns -1.
        /// </summary>
        protected override int CheckIntersect(Vector3 rayPosition, Vector3 rayDirection)
        {
            // Check the mesh
			if(_mesh.Intersect(rayPosition, rayDirection))
				return 1;

			return -1;
        }


		/// <summary>
		/// Removing a freshly built delegate works because delegate equality compares the target
		/// object and the method.
		/// </summary>
		public override void Dispose()
        {
            if( _originalObject is Obratec.DataBinding.BindingSource)
            {
                ((Obratec.DataBinding.BindingSource)_originalObject).PropertyChanged -=
                    new Obratec.DataBinding.ChangedEventHandler(_originalObject_PropertyChanged);
            }
            DisposeTextures();
            // Dispose auto mesh
			_mesh?.Dispose();
            _mesh = null;
			if( _label != null )
			{
				_label.Dispose();
				_label = null;
			}
			GC.SuppressFinalize(this);
        }
        #endregion
	}
}
