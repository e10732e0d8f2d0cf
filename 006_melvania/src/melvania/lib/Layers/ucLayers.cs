/*
 * Shows the LAYER subsections of a parameter section as rows of a details list, and lets the user
 * open a property dialog on one row. SyncUp rebuilds every row from the parameters each time it is
 * called. The double-click handler works on whichever row is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.RSParm;

namespace melvania.lib.Layers
{
	/// <summary>
	/// List of image layers (LayerItemB/E/P/X) filled from the "LAYER" sections of a parameter
	/// set. A double click edits the item in an LProperty dialog.
	/// </summary>
	public class ucLayers : System.Windows.Forms.UserControl
	{
		public const string strLayerSect = "LAYER";
		private System.Windows.Forms.ListView m_list;
		private System.ComponentModel.Container components = null;

		public ucLayers()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.m_list = new System.Windows.Forms.ListView();
			this.SuspendLayout();
			// 
			// m_list
			// 
			this.m_list.Columns.Add( "Layer", 100, HorizontalAlignment.Left );
			this.m_list.Columns.Add( "Visible", 50, HorizontalAlignment.Left );
			this.m_list.Columns.Add( "Parameter", 60, HorizontalAlignment.Left );
			this.m_list.Columns.Add( "Type", 40, HorizontalAlignment.Left );
			this.m_list.Columns.Add( "Color", 40, HorizontalAlignment.Left );
			this.m_list.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_list.FullRowSelect = true;
			this.m_list.MultiSelect = false;
			this.m_list.Name = "m_list";
			this.m_list.View = System.Windows.Forms.View.Details;
			this.m_list.DoubleClick += new System.EventHandler( this.m_list_DoubleClick );
			// 
			// ucLayers
			// 
			this.Controls.Add( this.m_list );
			this.Name = "ucLayers";
			this.Size = new System.Drawing.Size( 300, 200 );
			this.ResumeLayout( false );
		}
		#endregion

		/// <summary>
		/// One item for each LAYER section. LR_Kind picks the item class: B (with its colour model
		/// from the ME_ values), E, P (with LR_Param) or X (with LR_Layers, entries split on ';').
		/// </summary>
		public void SyncUp( IVParams vp )
		{
			// Cleared first, so a repeated SyncUp replaces the rows instead of appending to them.
			m_list.Items.Clear();
			foreach( EnumByIndex ei in vp.SubSections.GetAllIndexes( strLayerSect ) )
			{
				IVParams lp = (IVParams)ei.Value;
				// Without LR_Name, the section's index is shown as the name.
				string name = lp.GetString( "LR_Name", ei.PIndex );
				bool vis = lp.GetBool( "LR_Visible", true );
				string type = lp.GetString( "LR_Type", null );
				Color col = Color.FromArgb( lp.GetInt( "LR_Color", Color.White.ToArgb() ) );
				LayerItem it;
				// A missing or unknown LR_Kind gives an E item.
				switch( lp.GetString( "LR_Kind", "E" ) )
				{
					case "B":
						MEDTParams edt = new MEDTParams();
						edt.SyncUp( lp );
						// Enum.Parse throws when LR_Type is not the name of a LayerTypeB member;
						// the E case at the default branch does the same with LayerTypeE.
						it = new LayerItemB( name, vis, type == null ? LayerTypeB.BN : (LayerTypeB)Enum.Parse( typeof( LayerTypeB ), type ), edt );
						break;
					case "P":
						it = new LayerItemP( name, vis, lp.GetDouble( "LR_Param", 0 ), LayerTypeR.M, col );
						break;
					case "X":
						// An empty LR_Layers splits into one empty entry, not an empty array.
						it = new LayerItemX( name, vis, lp.GetString( "LR_Layers", "" ).Split( ';' ), LayerTypeX.X, col );
						break;
					default:
						it = new LayerItemE( name, vis, type == null ? LayerTypeE.E : (LayerTypeE)Enum.Parse( typeof( LayerTypeE ), type ), col );
						break;
				}
				m_list.Items.Add( it );
			}
		}

		private void m_list_DoubleClick( object sender, System.EventArgs e )
		{
			if( m_list.SelectedItems.Count == 0 )
				return;
			// The dialog is modal and is disposed once it closes.
			using( LProperty dlg = new LProperty() )
			{
				dlg.EdtObject = m_list.SelectedItems[0];
				dlg.ShowDialog( FindForm() );
			}
		}
	}
}
