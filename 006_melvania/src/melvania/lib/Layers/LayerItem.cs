/*
 * Defines ListView rows for layers: a name column followed by visibility, a parameter, a layer
 * type and a colour swatch, with typed subclasses for four layer kinds. The base class keeps the
 * name and the attribute object, and re-declares many ListViewItem members with Browsable(false)
 * so that property grids show only the layer-specific ones. LayerItemX parses composite
 * definitions of the form "name  OP" into lists of layers and operations, which are the strings
 * ucEdtComposite produces. LayerItemTst fills a ucLayers control from preferences stored as
 * resources and shows it in a modal form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.Layers {
	public abstract class LayerItem:ListViewItem {
	#region Internals

		protected object m_lt;
		protected string m_name;

		/// <summary>
		/// Columns: 0 is the name, 1 the visibility as "True"/"False", 2 the parameter ("-" by
		/// default), 3 attr.ToString(), and 4 an empty cell whose background is the layer colour.
		/// UseItemStyleForSubItems must be false, otherwise the item style hides the BackColor of
		/// cell 4.
		/// </summary>
		public LayerItem( string sname, bool vis, object attr, Color col) :base( sname) {
			m_name = sname;
			m_lt = attr;
			UseItemStyleForSubItems = false;
			SubItems.Add( vis.ToString());
			SubItems.Add( "-");
			SubItems.Add( attr.ToString());
			SubItems.Add( "");
			ListViewItem.ListViewSubItem lt = SubItems[4];
			lt.BackColor = col;
		}
	#endregion

	#region Accessors
		[Browsable(false)]
		[Description("LayerColor")]
		public string Name {
			// Returns the constructor name, which stays fixed even if Text is changed later.
			get {
				return m_name;
			}
		}

		[Browsable(true)]
		[Description("LayerColor")]
		public Color LayerColor {
			get {
				return SubItems[4].BackColor;
			}
			set {
				SubItems[4].BackColor = value;
			}
		}

		[Browsable(true)]
		[Description("LayerVisibility")]
		public bool LayerVisibility {
			get {
				// bool.Parse throws if column 1 holds anything other than a boolean string.
				return (bool.Parse( SubItems[1].Text));
			}
			set {
				SubItems[1].Text = value.ToString();
			}
		}

		#region Overrides

		/// <summary>
		/// These re-declarations only hide base members from designers; each forwards to base, so
		/// runtime behaviour is unchanged.
		/// </summary>
		[Browsable(false)]
		[Category("Misc")]
		[Description("BackColor")]
		public new Color BackColor { 
			get { 
				return base.BackColor;
			} 
			set { 
				base.BackColor = value;
			} 
		} 
		
		
		[Browsable(false)]
		[Category("Misc")]
		[Description("Checked")]
		public new bool Checked { 
			get { 
				return base.Checked;
			} 
			set { 
				base.Checked = value;
			} 
		}
		
		[Browsable(false)]
		[Category("Data")]
		[Description("Checked")]
		public new ListViewItem.ListViewSubItemCollection SubItems { 
			get { 
				return base.SubItems;
			} 
		} 
		
		[Browsable(false)]
		[Category("Data")]
		[Description("Checked")]
		public new Font Font { 
			get { 
				return base.Font;
			} 
			set { 
				base.Font = value;
			} 
		} 

		[Browsable(false)]
		[Category("Data")]
		[Description("Tag")]
		public new object Tag { 
			get { 
				return base.Tag;
			} 
			set { 
				base.Tag = value;
			} 
		} 

		[Browsable(false)]
		[Category("Misc")]
		[Description("ForeColor")]
		public new Color ForeColor { 
			get { 
				return base.ForeColor;
			} 
			set { 
				base.ForeColor = value;
			} 
		} 

		[Browsable(false)]
		[Category("Misc")]
		[Description("ImageIndex")]
		public new int ImageIndex { 
			get { 
				return base.ImageIndex;
			} 
			set { 
				base.ImageIndex = value;
			} 
		} 

		[Browsable(false)]
		[Category("Misc")]
		[Description("StateImageIndex")]
		public new int StateImageIndex { 
			get { 
				return base.StateImageIndex;
			} 
			set { 
				base.StateImageIndex = value;
			} 
		}
		[Browsable(false)]
		[Category("Misc")]
		[Description("Text")]
		public new string Text { 
			get { 
				return base.Text;
			} 
			set { 
				base.Text = value;
			} 
		} 

		[Browsable(false)]
		[Category("Misc")]
		[Description("Text")]
		public new bool UseItemStyleForSubItems { 
			get { 
				return base.UseItemStyleForSubItems;
			} 
			set { 
				base.UseItemStyleForSubItems = value;
			} 
		}
		#endregion
		#endregion
	}

	public class LayerItemB:LayerItem {
		private	MEDTParams	m_edt;

		/// <summary>
		/// The swatch colour comes from the MaxColor of the colour model.
		/// </summary>
		public LayerItemB( string sname, bool vis, LayerTypeB attr, MEDTParams col) :base( sname, vis, attr, col.MaxColor) {
			m_edt = col;
			ListViewItem.ListViewSubItem lt = SubItems[4];
			lt.BackColor = m_edt.MaxColor;
		}

	#region Accessors
		[Description("LayerType")]
		public LayerTypeB LayerType {
			get {
				// m_lt only ever receives LayerTypeB values in this class, so the cast holds.
				return (LayerTypeB)m_lt;
			}
			set {
				m_lt = value;
				SubItems[3].Text = m_lt.ToString();
			}
		}

		#region Hiden

		[Description("LayerColor")]
		[Browsable(false)]
		public new Color LayerColor {
			get {
				return SubItems[4].BackColor;
			}
			set {
				SubItems[4].BackColor = value;
			}
		}

		public MEDTParams ColorModel {
			get {
				return m_edt;
			}
			set {
				// Replacing the colour model refreshes the swatch to its MaxColor.
				m_edt = value;
				SubItems[4].BackColor = m_edt.MaxColor;
			}
		}
		#endregion
	#endregion
	}

	public class LayerItemE:LayerItem {
		public LayerItemE( string sname, bool vis, LayerTypeE attr, Color col) :base( sname, vis, attr, col) {
		}

	#region Accessors
		[Description("LayerType")]
		public LayerTypeE LayerType {
			get {
				return (LayerTypeE)m_lt;
			}
			set {
				m_lt = value;
				SubItems[3].Text = m_lt.ToString();
			}
		}
	#endregion
	}

	public class LayerItemP:LayerItem {
		private	double		m_lp;

		public LayerItemP( string sname, bool vis, double par, LayerTypeR attr, Color col) :base( sname, vis, attr, col) {
			// Shows the parameter in column 2 in place of the "-" placeholder.
			ListViewItem.ListViewSubItem lt = SubItems[2];
			lt.Text = par.ToString();
			m_lp = par;
		}

	#region Accessors
		[Description("LayerType")]
		public LayerTypeR LayerType {
			get {
				return (LayerTypeR)m_lt;
			}
			set {
				m_lt = value;
				SubItems[3].Text = m_lt.ToString();
			}
		}

		[Description("LayerParameter")]
		public double LayerParameter {
			get {
				return m_lp;
			}
			set {
				m_lp = value;
				SubItems[2].Text = m_lp.ToString();
			}
		}
	#endregion
	}
	
	public class LayerItemX:LayerItem {
		private		string		m_str;
		private		string[]	m_strs;
        
        private     ArrayList   m_strL = new ArrayList();
        private     ArrayList   m_strO = new ArrayList();

		public LayerItemX( string sname, bool vis, string[] str, LayerTypeX attr, Color col) :base( sname, vis, attr, col) {
			SetLayersAndOperations( str);
		}

	#region Accessors
        [Description("LayersAndOperations")]
        public string LayersAndOperations {
            get {
                return m_str;
            }
        }

        [Description("LayersAndOperations")]
        [Browsable( false)]
        public string[] LayerAndOperations {
            get {
                return m_strs;
            }
        }

        [Browsable( false)]
        [Description("Layers")]
        public ArrayList Layers {
            get {
                return m_strL;
            }
        }

        /// <summary>
        /// Splits each entry at its last double space, so "Depth  AND" gives layer "Depth" and
        /// operation "AND". An entry without a separator adds only a layer, so Layers can hold one
        /// more item than the operations list. m_str joins the raw entries with no separator.
        /// </summary>
        public void     SetLayersAndOperations( string[] str) {
            m_strL.Clear();
            m_strO.Clear();
			m_strs = str;
            m_str = "";
            for( int i = 0; i < str.Length; i++) {
                string  l = str[i];
                m_str += l;
                int ip = l.LastIndexOf( "  ");
                if( ip > 0) {
                    string  o = l.Substring( ip+2);
                    m_strO.Add( o);
                    l = l.Substring( 0, ip);
                }
                m_strL.Add( l);
            }
		}

		[Description("LayerType")]
		public LayerTypeX LayerType {
			get {
				return (LayerTypeX)m_lt;
			}
			// Unlike the other subclasses, this setter does not rewrite column 3.
			set {
				m_lt = value;
			}
		}
	#endregion

		public void Update( string[] str) {
			SetLayersAndOperations( str);
		}
	}

	public class LayerItemTst {
		/// <summary>
		/// Registers descriptors from PrefSEL.xml, loads the defaults from PrefDflt.xml into
		/// VParams, and shows a ucLayers synced to them in a modal form that is disposed on close.
		/// </summary>
		public static void Tmp() {
			melvania.lib.RSParm.PDescr.RegisterFromResource( typeof( LayerItemTst).Assembly, "PrefSEL.xml");
			System.Xml.XmlDocument	xd = new System.Xml.XmlDocument();
			System.IO.Stream		st = Gen.GRes.Inst( typeof( LayerItemTst)).ResourceStream( "PrefDflt.xml");
			xd.Load( st);
			melvania.lib.RSParm.VParams	vp = new melvania.lib.RSParm.VParams();
			vp.FromXml( xd.DocumentElement, true);

			using( Form f = new Form()) {
                ucLayers ul = new ucLayers();
                ul.Dock = DockStyle.Fill;
                f.Controls.Add( ul);
                ul.SyncUp( vp);
				f.ShowDialog();
			}
		}
	}
}
