/*
 * Shows one object in a property grid inside a small tool window with an OK button. The
 * constructor builds the controls and then hooks grid selection changes and the Load event. On
 * load the window places itself to the right of its owner. AddContextMenu only stores a menu.
 * After each selection change in the grid, that menu is attached if the selected row is labelled
 * "LayersAndOperations" and removed otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace melvania.lib.Layers
{
    public class LProperty : System.Windows.Forms.Form
    {
        PropertyGrid m_propertyGrid;
        private Button button1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public LProperty()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Hooked after InitializeComponent, because m_propertyGrid is null until that call
            // creates it.
            m_propertyGrid.SelectedGridItemChanged += SelectedGridItemChanged;
            Load += OnLoad;
        }
        protected void OnLoad(object ob, EventArgs ev)
        {
            var ow = Owner;
            if (ow != null)
            {
                // Places the window flush against the owner's right edge, aligned with its top.
                // For example, an owner at (100, 50) that is 300 wide puts this window at (400,
                // 50). With no owner, the default location is kept.
                Location = new Point(ow.Location.X + ow.Width, ow.Location.Y);
            }
        }
        ContextMenu m_cm;
        public void AddContextMenu(ContextMenu cm)
        {
            // Only stores the menu, so a row that is already selected does not get it until the
            // grid selection changes again.
            m_cm = cm;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_propertyGrid
            // 
            this.m_propertyGrid.CommandsVisibleIfAvailable = true;
            this.m_propertyGrid.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_propertyGrid.HelpVisible = false;
            this.m_propertyGrid.LargeButtons = false;
            this.m_propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.m_propertyGrid.Name = "m_propertyGrid";
            this.m_propertyGrid.Size = new System.Drawing.Size(240, 100);
            this.m_propertyGrid.TabIndex = 0;
            this.m_propertyGrid.Text = "PropertyGrid";
            this.m_propertyGrid.ToolbarVisible = false;
            this.m_propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
            this.m_propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point((m_propertyGrid.Width - button1.Width) / 2, 107);
            this.button1.Name = "button1";
            this.button1.TabIndex = 1;
            this.button1.Text = "OK";
            // 
            // LProperty
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(240, 140);
            this.ControlBox = false;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.button1,
            this.m_propertyGrid});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "LProperty";
            this.Text = "Edit Layer";
            this.ResumeLayout(false);

        }
        #endregion
        public object EdtObject
        {
            get { return m_propertyGrid.SelectedObject; }
            set { m_propertyGrid.SelectedObject = value; }
        }

        protected void SelectedGridItemChanged(object ob, SelectedGridItemChangedEventArgs ev)
        {
            // The match is on the row's visible label, so it must equal that text exactly.
            if (ev.NewSelection.Label == "LayersAndOperations")
                m_propertyGrid.ContextMenu = m_cm;
            else
                m_propertyGrid.ContextMenu = null;
        }
    }
}
