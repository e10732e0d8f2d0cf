/*
 * Keeps a NumericUpDown and a TrackBar on the same value: the box holds the value itself and the
 * bar holds it times an integer scale, so narrow ranges get fractional bar steps. Editing or
 * leaving the box runs SyncBar, which moves the bar and raises ValueChanged. Scrolling runs
 * SyncBox, which writes the box and so comes back through SyncBar. SetRange picks the scale, sets
 * both controls' bounds and the labels, and sets the relaxed flag so subscribers see none of it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TestSDK
{
    /// <summary>
    /// Slider paired with a numeric box for choosing a value within a range.
    /// </summary>
    public class ucFloatBar : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Fixed bounds that SetRange applies to both controls before the requested range, so each
        /// call starts from the same state.
        /// </summary>
        private double min_value = 0;
        private double max_value = 10000;
        
        /// <summary>
        /// Filled with the requested min and max by SetRange; replace them before calling it to
        /// change the label text.
        /// </summary>
        public string fromFmt = "from {0:f2}";
        public string toFmt = "to {0:f2}";

        /// <summary>
        /// Bar position equals box value times this, so a scale of 5 gives bar steps of 0.2;
        /// SetTickFreq chooses it.
        /// </summary>
        private int scale = 1;
        
        public ucFloatBar()
        {
            InitializeComponent();
            // do linking
            this.m_valueBox.ValueChanged += new EventHandler ( SyncBar );
            this.m_valueBox.LostFocus += new EventHandler( SyncBar );
            this.LostFocus += new EventHandler( SyncBar );
            this.m_bar.Scroll += new EventHandler( SyncBox ); 

        }     

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_bar = new System.Windows.Forms.TrackBar();
            this.ml_minValue = new System.Windows.Forms.Label();
            this.ml_maxValue = new System.Windows.Forms.Label();
            this.m_valueBox = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.m_bar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_valueBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_bar
            // 
            this.m_bar.Location = new System.Drawing.Point(24, 40);
            this.m_bar.Name = "m_bar";
            this.m_bar.Size = new System.Drawing.Size(264, 42);
            this.m_bar.TabIndex = 0;
            // 
            // ml_minValue
            // 
            this.ml_minValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ml_minValue.Location = new System.Drawing.Point(8, 8);
            this.ml_minValue.Name = "ml_minValue";
            this.ml_minValue.Size = new System.Drawing.Size(88, 22);
            this.ml_minValue.TabIndex = 1;
            this.ml_minValue.Text = "from: 4000";
            // 
            // ml_maxValue
            // 
            this.ml_maxValue.Location = new System.Drawing.Point(208, 8);
            this.ml_maxValue.Name = "ml_maxValue";
            this.ml_maxValue.Size = new System.Drawing.Size(88, 22);
            this.ml_maxValue.TabIndex = 2;
            this.ml_maxValue.Text = "to 12000";
            this.ml_maxValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // m_valueBox
            // 
            this.m_valueBox.Location = new System.Drawing.Point(104, 8);
            this.m_valueBox.Name = "m_valueBox";
            this.m_valueBox.Size = new System.Drawing.Size(96, 20);
            this.m_valueBox.TabIndex = 3;
            // 
            // ucFloatBar
            // 
            this.Controls.Add(this.m_valueBox);
            this.Controls.Add(this.ml_maxValue);
            this.Controls.Add(this.ml_minValue);
            this.Controls.Add(this.m_bar);
            this.Name = "ucFloatBar";
            this.Size = new System.Drawing.Size(300, 96);
            ((System.ComponentModel.ISupportInitialize)(this.m_bar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_valueBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        
        
        private System.Windows.Forms.Label ml_minValue;
        private System.Windows.Forms.Label ml_maxValue;
        public System.Windows.Forms.NumericUpDown m_valueBox;
        public System.Windows.Forms.TrackBar m_bar;

        /// <summary>
        /// Get the minimum value of control.
        /// </summary>
        public double MinValue
        {
            // Read from the box, so this is the bound after rounding to DecimalPlaces, not
            // necessarily the argument given to SetRange.
            get { return (double) m_valueBox.Minimum; }
        }

        /// <summary>
        /// Get the maximum value of control.
        /// </summary>
        public double MaxValue
        {
            get { return (double) m_valueBox.Maximum; }
        }

        /// <summary>
        /// While true, SyncBar neither moves the bar nor raises ValueChanged.
        /// </summary>
        private bool relaxed = false;

        /* event */
        private EventHandler ValueChangedDelegates;
        public event EventHandler ValueChanged
        {
            add { ValueChangedDelegates += value; }
            remove { ValueChangedDelegates -= value; }
        }

        /// <summary>
        /// Set minimal and maximal values for control.
        /// </summary>
        /// <param name="min">Minimal value.</param>
        /// <param name="max">Maximum value.</param>
        public void SetRange ( double min, double max )
        {
            int decplaces = this.m_valueBox.DecimalPlaces;
            
            // ignore handling
            relaxed = true;
            
            // reset range
            m_valueBox.Minimum = (decimal) min_value;
            m_bar.Minimum = (int) min_value;
            m_valueBox.Maximum = (decimal) max_value;
            m_bar.Maximum = (int) max_value;
            
            // The span is truncated before bucketing: SetRange(1, 4) gives 3 and scale 5, so the
            // bar runs 5..20.
            SetTickFreq( (int) ( max - min ) );
            
            // Clamped against the reset bounds, so a min outside 0..10000 lands on the nearer of
            // those until the new range is applied below.
            this.Value = min;
            
            // set values
            ml_minValue.Text = string.Format ( fromFmt, min );
            // The bar bounds come from these rounded box bounds, not from the raw arguments.
            m_valueBox.Minimum = Math.Round ( (decimal) min, decplaces );
            m_bar.Minimum = (int) Math.Round ( scale * m_valueBox.Minimum );
            
            ml_maxValue.Text = string.Format ( toFmt, max );
            m_valueBox.Maximum = Math.Round ( (decimal) max, decplaces );
            m_bar.Maximum = (int) Math.Round ( scale * m_valueBox.Maximum );

            relaxed = false;
        }

        public double Value
        {
            get { return (double) m_valueBox.Value; }
            set {
                // NumericUpDown throws when Value is set outside Minimum..Maximum, so input is
                // clamped to the nearer bound first.
                if ( value < (double) m_valueBox.Minimum )
                    m_valueBox.Value = m_valueBox.Minimum;
                else if ( value > (double) m_valueBox.Maximum )
                    m_valueBox.Value = m_valueBox.Maximum;
                else
                    m_valueBox.Value = (decimal) value;
            }
        }

        private void SyncBar ( object sender, EventArgs ea )
        {
            // With scale 5 a box value of 2.3 gives 11.5, which decimal Math.Round turns into 12,
            // its even neighbour.
            if ( !relaxed ) 
                m_bar.Value = (int) Math.Round ( scale * m_valueBox.Value );
                        
            if ( ValueChangedDelegates != null && !relaxed )
                ValueChangedDelegates ( this, EventArgs.Empty );
        }
        
        /// <summary>
        /// This event is called once bar is scrolled. It will sync bar 
        /// with the number box.
        /// </summary>
        private void SyncBox ( object sender, EventArgs ea )
        {
            // With scale 5, bar position 12 gives 2.4.
            double value = (double) m_bar.Value / (double) scale;
            
            // zero relative changes are ignored
            if ( Math.Abs ( m_valueBox.Value - (decimal) value ) < (decimal) 0.0001 )
                return;
                
            // set value if in permited range
            if ( value < (double) m_valueBox.Minimum + ( 1.0/(double) scale ) * 0.5 )
                m_valueBox.Value = m_valueBox.Minimum;
            else if ( value > (double) m_valueBox.Maximum - ( 1.0/(double) scale ) * 0.5 )
                m_valueBox.Value = m_valueBox.Maximum;
            else
                m_valueBox.Value = (decimal) value;
        }
 
        /// <summary>
        /// Set tick frequency according type of values.
        /// </summary>
        /// <param name="diff">Difference between minimum and maximum.</param>
        private void SetTickFreq ( int diff )
        {   
            // Only spans under 2, 5 and 10 change the scale, to bar steps of 0.1, 0.2 and 0.5.
            // Branches that skip LargeChange or Increment keep earlier values. A negative span
            // takes the first branch.
            scale = 1;
            if ( diff < 2 ) 
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                this.m_valueBox.Increment = (decimal) 0.05;
                scale = 10;
                return;
            }
            
            if ( diff < 5 ) 
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                this.m_valueBox.Increment = (decimal) 0.1;
                scale = 5;
                return;
            }
            
            if ( diff < 10 ) 
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                this.m_valueBox.Increment = (decimal) 0.2;
                scale = 2;
                return;
            }
            if ( diff < 20 ) 
            {
                m_bar.TickFrequency = 1;
                m_bar.LargeChange = 1;
                this.m_valueBox.Increment = (decimal) 0.5;
                return;
            }
            if ( diff < 50 ) 
            {
                // Past this point, wider spans get sparser tick marks, up to 500 for spans of 5000
                // or more.
                m_bar.TickFrequency = 2;
                m_bar.LargeChange = 5;
                return;
            }
            if ( diff < 100 ) 
            {
                m_bar.TickFrequency = 5;
                m_bar.LargeChange = 10;
                this.m_valueBox.Increment = new decimal(5.0);
                return;
            }
            if ( diff < 200 ) 
            {
                m_bar.TickFrequency = 10;
                return;
            }
            if ( diff < 500 ) 
            {
                m_bar.TickFrequency = 20;
                return;
            }
            if ( diff < 1000 ) 
            {
                m_bar.TickFrequency = 50;
                return;
            }
            if ( diff < 2000 ) 
            {
                m_bar.TickFrequency = 100;
                return;
            }
            if ( diff < 5000 ) 
            {
                m_bar.TickFrequency = 200;
                return;
            }

            m_bar.TickFrequency = 500;
        }

    }
}
