/*
 * Keeps a 3D text label as a Direct3D text mesh plus the world matrix used to draw it. Text,
 * colour and font setters rebuild the mesh through ReCreate and Create. Offset, scale, RightHand,
 * AutoOffset and SetWorldMatrix only recompute the world matrix through UpdateWorldMatrix. The
 * public property setters also raise a change event; the other three do not. Render draws only
 * when the label is visible and its text is not blank, and it relies on Create having built the
 * mesh and material for the current text.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
	public class LabelObject : Obratec.DataBinding.BindingSource
	{
		#region Protected members
		protected Device _device;
		/// <summary>
		/// Only the signs of X and Y matter: a negative X or Y makes UpdateWorldMatrix add a
		/// half-turn flip.
		/// </summary>
		protected Vector3 _rightHand;
		/// <summary>
		/// Null until Create runs with a device and non-blank text.
		/// </summary>
		protected Mesh _mesh;
		protected Material _material;		
		protected Material _selMaterial;
		/// <summary>
		/// _objMatrix holds the parent matrix given to SetWorldMatrix and is applied last.
		/// _worldMatrix is the composed result that Render uses.
		/// </summary>
		private Matrix _worldMatrix, _objMatrix;
		/// <summary>
		/// Passed straight to Mesh.TextFromFont as its deviation and extrusion arguments; with an
		/// extrusion of 0 the text is flat.
		/// </summary>
		protected float _deviation, _extrusion;
		private string _text;
		protected Vector3 _offset;
		protected System.Drawing.Color _color;
		protected System.Drawing.Font _font;
		protected bool _visible;
		protected float _scale;
		#endregion

		/// <summary>
		/// No mesh is built here because the text starts empty, and the label stays hidden until
		/// Visible is set.
		/// </summary>
		internal LabelObject(Device  device)
		{
			_device   = device;
			_worldMatrix = Matrix.Identity;
			_objMatrix = Matrix.Identity;
			_deviation = .001f;
			_extrusion = 0;
			_rightHand = new Vector3(1, 1, 1);
			_text = "";
			_visible = false;
			_scale = 1;
			_color = Color.White;
			_offset = new Vector3();
            _font = new System.Drawing.Font("Arial", 2.5f);
		}

		#region Public Members
		public virtual string Text
		{
			get 
			{ 
				return _text; 
			}
			set 
			{
				_text = value;
				ReCreate();
				RaiseChangedEvent("Label object", EventArgs.Empty);
			}
		}

		[System.ComponentModel.TypeConverter(typeof(Vector3TypeConverter))]
		public virtual Vector3 Offset
		{
			get 
			{
				return _offset; 
			}
			set 
			{
				_offset = value;
				UpdateWorldMatrix();
				RaiseChangedEvent("Label object", EventArgs.Empty);
			}
		}

		public Color LabelColor 
		{
			get { return _color; }
			set 
			{ 
				_color = value; 
				ReCreate();
				RaiseChangedEvent("Label object", EventArgs.Empty);
			}
		}

		public Font LabelFont
		{
			get { return _font; }
			set 
			{ 
				_font = value; 
				ReCreate();
				RaiseChangedEvent("Label object", EventArgs.Empty);
			}
		}

		public virtual bool Visible
		{
			get { return _visible; }
			set 
			{ 
				_visible = value; 
				RaiseChangedEvent("Label object", EventArgs.Empty);
			}
		}

		public float Scale
		{
			get { return _scale; }
			set 
			{ 
				_scale = value; 
				UpdateWorldMatrix();
				RaiseChangedEvent("Label object", EventArgs.Empty);
			}
		}

		#endregion
		
		/// <summary>
		/// Disposes the previous mesh first. With blank text no new mesh is made, and Render then
		/// returns early because the text is blank.
		/// </summary>
		protected virtual void Create( Device device )
		{
			_mesh?.Dispose();

			if ( _text.Trim() != "" )
			{
				_material = new Material();
				// All four material components get the same colour, so the text shows that colour
				// whatever the lighting.
				_material.Ambient = _material.Emissive = _material.Diffuse = _material.Specular = _color;
				_mesh = Mesh.TextFromFont(device, _font, _text, _deviation, _extrusion);
				UpdateWorldMatrix();
			}			
		}

		/// <summary>
		/// Puts the label at the lower right of the object's bounding sphere. For example, centre
		/// (1,1,0) and radius 2 give offset (3,-1,0). No change event is raised.
		/// </summary>
		public void AutoOffset( Vector3 objCenter, float objRadius )
		{
			_offset.X = objCenter.X + objRadius;
			_offset.Y = objCenter.Y - objRadius;
			_offset.Z = objCenter.Z ;
			UpdateWorldMatrix();
		}

		internal Vector3 RightHand
		{
			set 
			{ 
				_rightHand = value; 
				UpdateWorldMatrix(); 
			}
		}

		public virtual void  Render(Device device)
		{
			if( !_visible || _text.Trim().Length == 0)
				return;

			// Set parameters for the mesh and render
			
			// Set the world matrix for the label object
			device.Transform.World = _worldMatrix;
			// Setup the font color
			device.Material = _material;
			// Cull clockwise faces for the first pass
			device.RenderState.CullMode = Cull.Clockwise;
			// The first pass keeps only faces not wound clockwise; the second pass draws every
			// face, so the text is visible from either side.
			_mesh.DrawSubset(0);
			
			// Draw again without culling
			device.RenderState.CullMode = Cull.None;
			_mesh.DrawSubset(0);
		}

		public virtual void SetWorldMatrix( Matrix parentMatrix )
		{
			_objMatrix = parentMatrix;
			UpdateWorldMatrix();
		}

		/// <summary>
		/// X is tested before Y, so a hand of (-1,-1,1) gets only the Y half-turn. Because the
		/// matrices are multiplied left to right, a vertex is scaled, then offset, then flipped,
		/// then placed by the parent. Example: scale 2, offset (1,0,0) and negative X take vertex
		/// (1,0,0) to (2,0,0), then (3,0,0), then (-3,0,0).
		/// </summary>
		private void UpdateWorldMatrix()
		{
			lock(this)
			{
				Vector3 actOffset;				
				Matrix handMatrix = Matrix.Identity;
				// Calculate the world matrix
				if( _rightHand.X < 0)
				{
					handMatrix *= Matrix.RotationY((float)Math.PI);
				}
				else if( _rightHand.Y < 0)
				{
					handMatrix *= Matrix.RotationX((float)Math.PI);
				}
 
				actOffset = _offset;
				_worldMatrix = Matrix.Scaling(_scale, _scale, _scale) *
					Matrix.Translation( actOffset ) *
					handMatrix *
					_objMatrix;
			}
		}

		// Called from the property which set the text to recreate data
		protected virtual void ReCreate()
		{
			if( _device != null )
				Create( _device );
		}

		/// <summary>
		/// The font is disposed here even when it came in through LabelFont, so a font passed to
		/// that setter should not be reused afterwards.
		/// </summary>
		public virtual void Dispose()
		{
			if( _mesh != null)
			{
				_mesh.Dispose();
				_mesh = null;
			}

            if (_font != null)
            {
                _font.Dispose();
                _font = null;
            }

			GC.SuppressFinalize(this);
		}
	}
}
