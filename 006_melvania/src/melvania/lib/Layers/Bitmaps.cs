/*
 * Converts between System.Drawing bitmaps and the BitMask and Mem grids, traces contours on masks,
 * and provides a WinForms control for building layer expressions. Bitmap2BitMask and RSBed2Bitmap
 * both lock the bitmap and walk its scanlines with pointers. Both flip rows, so grid row 0 is the
 * bottom row of the image. BitMaskSmooth, BitMaskContourII and ObjMaskDo rely on BitMask
 * morphology and 8-connected contour stepping, and return null when a trace cannot close.
 * ucEdtComposite moves layer names between two list boxes and tags each entry with a trailing
 * operator after two spaces; its Idle handler keeps the button states in step with the lists.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
namespace melvania.lib.Layers {
	using Mem = norlania.lib.math.Mem;
	using BitMask = norlania.lib.math.geom.BitMask;
	using RSPadM = norlania.lib.math.geom.RSPadM;
	using IDX = norlania.lib.math.geom.IDX;
    using IVal2Color = melvania.lib.Gen.IVal2Color;

    public sealed class Bitlib {
        /// <summary>
        /// The field order B, G, R matches the byte order of a Format24bppRgb pixel in memory, so
        /// each increment of an RGB pointer moves exactly one pixel.
        /// </summary>
        private struct RGB {
            public byte B, G, R;

            public RGB( Color c) {
                R = c.R;
                G = c.G;
                B = c.B;
            }

            /// <summary>
            /// Compares all three channels; Bitmap2BitMask uses it to test each pixel against the
            /// background colour.
            /// </summary>
            public static bool operator == (RGB a, RGB b)
            {
                return (a.B == b.B && a.G == b.G && a.R == b.R);
            }
            
            public static bool operator != (RGB a, RGB b)
            {
                return (a.B != b.B || a.G != b.G || a.R != b.R);
            }

            public override bool Equals(object x)
            {
                if (x is RGB)
                {
                    RGB a = (RGB) x;
                    return (this == a);
                }
                return false;
            }

            /// <summary>
            /// XOR of the channel hashes: equal colours hash equally, and colours whose channels
            /// are permuted also collide.
            /// </summary>
            public override int GetHashCode()
            {
                return (B.GetHashCode() ^ G.GetHashCode() ^ R.GetHashCode());
            }
        }

        /// <summary>
        /// Same layout idea as RGB with alpha last, matching the B, G, R, A byte order of a 32bpp
        /// pixel.
        /// </summary>
        private struct ARGB {
            public byte B, G, R, A;

            public ARGB( Color c) {
				A = c.A;
                R = c.R;
                G = c.G;
                B = c.B;
            }
        }

		/// <summary>
		/// Uses black as the background, so every non-black pixel becomes a set bit.
		/// </summary>
		public static BitMask Bitmap2BitMask( Bitmap bm) {
			return Bitmap2BitMask( bm, Color.Black);
		}
        /// <summary>
        /// Sets a mask bit for every pixel whose RGB differs from cbg. The alpha of cbg is ignored
        /// because the bitmap is locked as 24bpp, and LockBits converts other formats to that
        /// layout.
        /// </summary>
        public static unsafe BitMask Bitmap2BitMask( Bitmap bm, Color cbg) {
            int     nx   = bm.Width;
            int     ny   = bm.Height;
            BitMask rm   = new BitMask( nx, ny);
            RGB     cref = new RGB( cbg);

            // Get the image's original bits
            BitmapData bmd = bm.LockBits( new Rectangle( 0, 0, nx, ny), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            // Stride is the padded byte length of a row, a multiple of four, so rows are addressed
            // with it and not with nx*3; for example nx=5 gives 15 bytes but a stride of 16.
            int        scanline = bmd.Stride;

            RGB   *pix0 = (RGB*) (void *) bmd.Scan0;

            for( int iy = 0; iy < ny; iy++) {
                // Mask row iy reads scanline ny-iy-1, so mask row 0 is the bottom of the image;
                // with ny=4, iy=0 reads scanline 3.
                RGB   *scan = (RGB *) ((long) pix0 + ((ny - iy - 1) * scanline));
                for( int ix = 0; ix < nx; ix++, scan++) {
                    if( *scan != cref) {
                        rm.SetBit( rm.aIdx( ix, iy));
                   }
                }
            }
            // The pixel pointers are valid only while the bits are locked, so this must come after
            // the loop.
            bm.UnlockBits( bmd);

            return rm;
        }

		/// <summary>
		/// Looks up the named bed and renders it; the name is passed on so that RSBed2Bitmap can
		/// apply the scaling specific to "Z".
		/// </summary>
		public static Bitmap	RSPadM2Bitmap( RSPadM rp, string bedName, IVal2Color v2c) {
			return RSBed2Bitmap( rp.GetBedArray( bedName), v2c, bedName);
		}

		private static Bitmap RSBed2Bitmap( Mem rb, IVal2Color v2c) {
			return RSBed2Bitmap( rb, v2c, null);
		}

        private static unsafe Bitmap RSBed2Bitmap( Mem rb, IVal2Color v2c, string bedName) {
            int	nx = rb.NX;
            int	ny = rb.NY;

			bool	invZ = false;
			// For the "Z" bed each value becomes -v/1000 before the colour lookup, so 2500 maps to
			// -2.5; other beds pass through unchanged.
			if( bedName != null && bedName.Equals( "Z")) {
				invZ = true;
			}

			PixelFormat	fmt = PixelFormat.Format32bppArgb;
            Bitmap bm = new Bitmap( nx, ny, fmt);

            BitmapData bmd = bm.LockBits( new Rectangle( 0, 0, nx, ny), ImageLockMode.WriteOnly, fmt);

            int	scanline = bmd.Stride;
			
            byte   *pix0 = (byte *) (void *) bmd.Scan0;

            for( int iy = 0; iy < ny; iy++) {
                // Each 32bpp pixel is one int, and ToArgb packs A,R,G,B so that the little-endian
                // bytes land as B,G,R,A. The row flip matches Bitmap2BitMask.
                int   *scan = (int *)((long) pix0 + ((ny - iy - 1) * scanline));
                for( int ix = 0; ix < nx; ix++, scan++) {
                    // This black is always replaced by the v2c result before it is written.
                    Color   col = Color.Black;
                    double	v = rb.GetDouble( ix, iy);
					if( invZ) {
						v = -v/1000;
					}
					col = v2c.Val2Col( v);
                    *scan = col.ToArgb();
                }
            }
            bm.UnlockBits( bmd);

            return bm;
        }
        
        /// <summary>
        /// Uses the K38 kernel by default.
        /// </summary>
        public static BitMask BitMaskSmooth( BitMask bm) {
            return BitMaskSmooth( bm, BitMask.K38);
        }

        /// <summary>
        /// Closing runs first to fill small holes and gaps, then opening removes small specks and
        /// spurs, both with the same kernel. The change counts are discarded.
        /// </summary>
        public static BitMask BitMaskSmooth( BitMask bm, IDX[] kern) {
            int ches;
            bm = bm.Closing( kern, out ches);
            bm = bm.Opening( kern, out ches);
            return bm;
        }

        /// <summary>
        /// Traces the 8-connected contour from the first set bit until the trace comes back to that
        /// bit. Returns null for an empty mask, when Contour8Next finds no next point, or when the
        /// trace revisits any point other than the start.
        /// </summary>
        public static IDX[] BitMaskContourII( BitMask bmCont) {
            IDX   start = bmCont.FindBit(true);
            if( start == IDX.Null) {
                return null;
            }
            ArrayList   aidx = new ArrayList();
            aidx.Add( start);

            IDX     prevIDX = start;
            IDX     thisIDX = start;
            while( true) {
                IDX     nextIDX = bmCont.Contour8Next( thisIDX, prevIDX);
                if( nextIDX == IDX.Null) {
                    return null;
                }
                // Contains scans the whole list, so the overall cost grows with the square of the
                // contour length.
                if( aidx.Contains( nextIDX)) {
                    if( nextIDX == start) {
                        break;
                    } else {
                        return null;
                    }
                }
                aidx.Add( nextIDX);
                prevIDX = thisIDX;
                thisIDX = nextIDX;
            }
            return (IDX[]) aidx.ToArray( typeof( IDX));
        }
        
        /// <summary>
        /// Замещает 1 в бинарной маске объекта битами данных если там 1,
        /// а в остальных местах обнуляет
        /// </summary>
        /// <returns>очередь индексов, "борт" (граница построена 8-связным поиском"</returns>
        public static Queue ObjMaskDo( BitMask bmData, BitMask bmObjMask) {
            // First phase: walks the border of the object mask from its first bit until it reaches
            // a point that is also set in bmData. That point becomes the new start, so the queue
            // always begins inside a data run. Returns null if a full loop finds no such point or
            // if stepping fails.
            BitMask bmBorder = bmObjMask.MaskBorder();
            IDX start = bmBorder.FindBit(true);
            if( start == IDX.Null) {
                return null;
            }

            IDX _1 = start;
            IDX _0 = start;
            do {
                // The initial border point is tested before any step is taken.
                if( bmData[_1]) {
                    start = _0 = _1;
                    break;
                }
                IDX nx1 = bmBorder.Contour8Next( _1, _0);
                if( nx1 == IDX.Null) return null;           // BAD!!!
                if( nx1 == start) return null;
                _0 = _1;
                _1 = nx1;
            } while( true);

            // Second phase: walks once around the border from the new start. Each change between
            // data and non-data queues a point: leaving data queues the last data point (_1), and
            // entering data queues the first data point (nx1).
            Queue pars = new Queue();
            IDX nexparPrev = start; 
            pars.Enqueue( nexparPrev);

            bool	bdata = true;
            do {
                IDX nx1 = bmBorder.Contour8Next( _1, _0);
                if( nx1 == IDX.Null){
                    return null;
                }
                if( nx1 == start) {
                    break;
                }
                // Border points that are absent from bmData are cleared in bmObjMask itself, so
                // the caller's mask is modified in place.
                bool bd = bmData[nx1].Equals( true);
                if( bd.Equals( false)) {
                    bmObjMask.ClearBit( nx1);
                }

                // Example: border A,B set in data, C,D not set, E set, then back to A. The queue
                // is A, then B when C is reached, then E when E is reached.
                if( bdata != bd) {
                    IDX   nexpar;
                    if( bdata) {
                        nexpar = _1;
                    } else {
                        nexpar = nx1;
                        // проверка на закольцованность
                        if( pars.Contains( nexpar)) {
                            return null;
                        }
                    }

                    pars.Enqueue( nexpar);
                    bdata = bd;
                }
                _0 = _1;
                _1 = nx1;
            } while( true);

            // Moves the start from the front to the back; in the example above [A,B,E] becomes
            // [B,E,A].
            if( pars.Count > 1) {
                nexparPrev = (IDX) pars.Dequeue();
                pars.Enqueue( nexparPrev);
            }
            return pars;
        }
    }

    /// <summary>
    /// Names start in the From list. Set moves the first name to To, and each operator button tags
    /// the last To entry as "name  OP" and then moves the selected From name after it. Result
    /// receives the To entries in the format that LayerItemX.SetLayersAndOperations splits.
    /// </summary>
    public class ucEdtComposite: System.Windows.Forms.UserControl {
        private System.Windows.Forms.ListBox m_listBOXFrom;
        private System.Windows.Forms.ListBox m_listBOXTo;
        private System.Windows.Forms.Button m_AND_BTN;
        private System.Windows.Forms.Button m_OR_BTN;
        private System.Windows.Forms.Button m_XOR_BTN;
        private System.Windows.Forms.Button m_SUB_BTN;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button m_SetBtn;
        private System.Windows.Forms.Button m_RemBtn;
        private System.Windows.Forms.Button m_Cancel_BTN;
        private System.Windows.Forms.Button m_OK_BTN;

		public ucEdtComposite() {
			InitializeComponent();
			// Application.Idle is static, so the handler stays attached until Dispose removes it.
			// Removing it with a new delegate works because delegates compare by target and
			// method.
			System.Windows.Forms.Application.Idle += new System.EventHandler( IdleHandler);
		}

        protected override void Dispose( bool disposing) {
            if (disposing) {
                System.Windows.Forms.Application.Idle -= new System.EventHandler( IdleHandler);
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.m_listBOXFrom = new System.Windows.Forms.ListBox();
            this.m_listBOXTo = new System.Windows.Forms.ListBox();
            this.m_AND_BTN = new System.Windows.Forms.Button();
            this.m_OR_BTN = new System.Windows.Forms.Button();
            this.m_XOR_BTN = new System.Windows.Forms.Button();
            this.m_SUB_BTN = new System.Windows.Forms.Button();
            this.m_OK_BTN = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_SetBtn = new System.Windows.Forms.Button();
            this.m_RemBtn = new System.Windows.Forms.Button();
            this.m_Cancel_BTN = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_listBOXFrom
            // 
            this.m_listBOXFrom.DrawMode = System.Windows.Forms.DrawMode.Normal;
            this.m_listBOXFrom.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            this.m_listBOXFrom.ItemHeight = 18;
            this.m_listBOXFrom.Location = new System.Drawing.Point(8, 40);
            this.m_listBOXFrom.Name = "m_listBOXFrom";
            this.m_listBOXFrom.Size = new System.Drawing.Size(232, 130);
            this.m_listBOXFrom.TabIndex = 0;
            // 
            // m_listBOXTo
            // 
            this.m_listBOXTo.DrawMode = System.Windows.Forms.DrawMode.Normal;
            this.m_listBOXTo.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            this.m_listBOXTo.ItemHeight = 18;
            this.m_listBOXTo.Location = new System.Drawing.Point(8, 256);
            this.m_listBOXTo.Name = "m_listBOXTo";
            this.m_listBOXTo.Size = new System.Drawing.Size(232, 112);
            this.m_listBOXTo.TabIndex = 1;
            // 
            // m_AND_BTN
            // 
            this.m_AND_BTN.Location = new System.Drawing.Point(8, 192);
            this.m_AND_BTN.Name = "m_AND_BTN";
            this.m_AND_BTN.Size = new System.Drawing.Size(56, 23);
            this.m_AND_BTN.TabIndex = 3;
            this.m_AND_BTN.Text = "AND";
            this.m_AND_BTN.Click += new System.EventHandler(this.m_AND_BTN_Click);
            // 
            // m_OR_BTN
            // 
            this.m_OR_BTN.Location = new System.Drawing.Point(69, 192);
            this.m_OR_BTN.Name = "m_OR_BTN";
            this.m_OR_BTN.Size = new System.Drawing.Size(56, 23);
            this.m_OR_BTN.TabIndex = 4;
            this.m_OR_BTN.Text = "OR";
            this.m_OR_BTN.Click += new System.EventHandler(this.m_OR_BTN_Click);
            // 
            // m_XOR_BTN
            // 
            this.m_XOR_BTN.Location = new System.Drawing.Point(130, 192);
            this.m_XOR_BTN.Name = "m_XOR_BTN";
            this.m_XOR_BTN.Size = new System.Drawing.Size(56, 23);
            this.m_XOR_BTN.TabIndex = 5;
            this.m_XOR_BTN.Text = "XOR";
            this.m_XOR_BTN.Click += new System.EventHandler(this.m_XOR_BTN_Click);
            // 
            // m_SUB_BTN
            // 
            this.m_SUB_BTN.Location = new System.Drawing.Point(191, 192);
            this.m_SUB_BTN.Name = "m_SUB_BTN";
            this.m_SUB_BTN.Size = new System.Drawing.Size(56, 23);
            this.m_SUB_BTN.TabIndex = 6;
            this.m_SUB_BTN.Text = "SUB";
            this.m_SUB_BTN.Click += new System.EventHandler(this.m_SUB_BTN_Click);
            // 
            // m_OK_BTN
            // 
            this.m_OK_BTN.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_OK_BTN.Location = new System.Drawing.Point(16, 408);
            this.m_OK_BTN.Name = "m_OK_BTN";
            this.m_OK_BTN.TabIndex = 7;
            this.m_OK_BTN.Text = "OK";
            this.m_OK_BTN.Click += new System.EventHandler(this.m_OK_BTN_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(72, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 23);
            this.label1.TabIndex = 8;
            this.label1.Text = "Layers";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_SetBtn
            // 
            this.m_SetBtn.Location = new System.Drawing.Point(96, 224);
            this.m_SetBtn.Name = "m_SetBtn";
            this.m_SetBtn.Size = new System.Drawing.Size(56, 23);
            this.m_SetBtn.TabIndex = 9;
            this.m_SetBtn.Text = "Set";
            this.m_SetBtn.Click += new System.EventHandler(this.m_SetBtn_Click);
            // 
            // m_RemBtn
            // 
            this.m_RemBtn.Location = new System.Drawing.Point(88, 376);
            this.m_RemBtn.Name = "m_RemBtn";
            this.m_RemBtn.Size = new System.Drawing.Size(72, 23);
            this.m_RemBtn.TabIndex = 10;
            this.m_RemBtn.Text = "Remove";
            this.m_RemBtn.Click += new System.EventHandler(this.m_RemBtn_Click);
            // 
            // m_Cancel_BTN
            // 
            this.m_Cancel_BTN.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Cancel_BTN.Location = new System.Drawing.Point(152, 408);
            this.m_Cancel_BTN.Name = "m_Cancel_BTN";
            this.m_Cancel_BTN.TabIndex = 11;
            this.m_Cancel_BTN.Text = "Cancel";
            // 
            // ucEdtComposite
            // 
            this.Controls.Add(this.m_Cancel_BTN);
            this.Controls.Add(this.m_RemBtn);
            this.Controls.Add(this.m_SetBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_OK_BTN);
            this.Controls.Add(this.m_SUB_BTN);
            this.Controls.Add(this.m_XOR_BTN);
            this.Controls.Add(this.m_OR_BTN);
            this.Controls.Add(this.m_AND_BTN);
            this.Controls.Add(this.m_listBOXTo);
            this.Controls.Add(this.m_listBOXFrom);
            this.Name = "ucEdtComposite";
            this.Size = new System.Drawing.Size(248, 448);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fills both lists as given; To entries are expected in "name  OP" form, with the last
		/// entry untagged.
		/// </summary>
		public void SetContent( string[] to, ArrayList from) {
			foreach( string l in from) {
				m_listBOXFrom.Items.Add( l);
			}
			foreach( string o in to) {
				m_listBOXTo.Items.Add( o);
			}
		}
		
		/// <summary>
		/// Entry i is the name of layer i, plus two spaces and operation i when one exists; with 3
		/// layers and 2 operations, the last entry has no operator.
		/// </summary>
		public void SetContent( ArrayList from, LayerComposite lc) {
			foreach( string l in from) {
				m_listBOXFrom.Items.Add( l);
			}
            for( int i = 0; i < lc.Layers.Count; i++) {
                string n = ((ILayer)lc.Layers[i]).Name;
                if( lc.Operations.Count > i) {
                    n = n + "  " + ((LayerOperation)lc.Operations[i]).ToString();
                }
                m_listBOXTo.Items.Add( n);
            }
		}
		
		/// <summary>
		/// Runs on every idle pass. Set is enabled only while To is empty, the operators only once
		/// To has entries, Remove when a To entry is selected, and OK when To is not empty.
		/// Exceptions are swallowed, so a failed read leaves the states as they were.
		/// </summary>
		protected void IdleHandler( object ob, System.EventArgs ev) {
			try {
				string	s = null;
				try {
					s = m_listBOXFrom.Text;
				} catch( System.Exception) {}
				m_SetBtn.Enabled = (s != "" && s != null && m_listBOXTo.Items.Count == 0);
				m_AND_BTN.Enabled = m_OR_BTN.Enabled = m_SUB_BTN.Enabled = m_XOR_BTN.Enabled = (s != "" && s != null && !m_SetBtn.Enabled);
				try {
					s = m_listBOXTo.Text;
				} catch( System.Exception) {
					s = null;
				}
				m_RemBtn.Enabled = (s != "" && s != null);

				m_OK_BTN.Enabled = m_listBOXTo.Items.Count != 0;
			} catch( System.Exception) {
			}
		}
        
		/// <summary>
		/// The Idle handler enables this only when To has an entry and a From name is selected. The
		/// last To entry gets "  AND", and the selected name is then appended untagged and taken
		/// out of From.
		/// </summary>
		private void m_AND_BTN_Click(object sender, System.EventArgs e) {
            string ln = (string) m_listBOXTo.Items[m_listBOXTo.Items.Count-1];
            ln += "  AND";
            m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = ln;
            
            m_listBOXTo.Items.Add( m_listBOXFrom.Text);
            m_listBOXFrom.Items.Remove( m_listBOXFrom.Text);
		}

		private void m_OR_BTN_Click(object sender, System.EventArgs e) {
            string ln = (string) m_listBOXTo.Items[m_listBOXTo.Items.Count-1];
            ln += "  OR";
            m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = ln;
            
            m_listBOXTo.Items.Add( m_listBOXFrom.Text);
            m_listBOXFrom.Items.Remove( m_listBOXFrom.Text);
		}

		private void m_XOR_BTN_Click(object sender, System.EventArgs e) {
            string ln = (string) m_listBOXTo.Items[m_listBOXTo.Items.Count-1];
            ln += "  XOR";
            m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = ln;
            
            m_listBOXTo.Items.Add( m_listBOXFrom.Text);
            m_listBOXFrom.Items.Remove( m_listBOXFrom.Text);
		}

		private void m_SUB_BTN_Click(object sender, System.EventArgs e) {
            string ln = (string) m_listBOXTo.Items[m_listBOXTo.Items.Count-1];
            ln += "  SUB";
            m_listBOXTo.Items[m_listBOXTo.Items.Count-1] = ln;
            
            m_listBOXTo.Items.Add( m_listBOXFrom.Text);
            m_listBOXFrom.Items.Remove( m_listBOXFrom.Text);
		}

		private void m_SetBtn_Click(object sender, System.EventArgs e) {
            m_listBOXTo.Items.Add( m_listBOXFrom.Text);
            m_listBOXFrom.Items.Remove( m_listBOXFrom.Text);
		}

		/// <summary>
		/// Returns the bare name, the text before the last two spaces, to From. If the removed
		/// entry was the last one, the new last entry drops its operator because nothing follows
		/// it: removing B from ["A  AND","B"] leaves ["A"].
		/// </summary>
		private void m_RemBtn_Click(object sender, System.EventArgs e) {
			int	i = m_listBOXTo.SelectedIndex;
            string s = (string) m_listBOXTo.Items[i];
            m_listBOXTo.Items.RemoveAt( i);
            int ip = s.LastIndexOf( "  ");
            if( ip > 0) {
                s = s.Substring( 0, ip);
            }
            m_listBOXFrom.Items.Add( s);
            if( i != 0 && i == m_listBOXTo.Items.Count) {
                s = (string) m_listBOXTo.Items[i-1];
                ip = s.LastIndexOf( "  ");
                s = s.Substring( 0, ip);
                m_listBOXTo.Items[i-1] = s;
            }
		}

		/// <summary>
		/// Remains null until OK is clicked.
		/// </summary>
		private string[]			m_res;
		public string[] Result {
			get {
				return m_res;
			}
		}

		/// <summary>
		/// Copies the To entries in order, with their operators included.
		/// </summary>
		private void m_OK_BTN_Click(object sender, System.EventArgs e) {
			m_res = new string[m_listBOXTo.Items.Count];
			for( int i = 0; i < m_listBOXTo.Items.Count; i++) {
				string	l = m_listBOXTo.Items[i] as string;
				m_res[i] = l;
			}
		}
	}
}
