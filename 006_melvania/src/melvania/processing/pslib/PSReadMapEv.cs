using System;
using System.IO;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Gen;


namespace melvania.processing.pslib
{
	/// <summary> Generates Map, Exploded Surface format files </summary>
	/// <remarks>
	/// <para>
	/// PSReadMapEv combines the traits of a coordinator, which controls completion and 
	/// commits reports data from PSReadMapTh classes.  The PSReadMapTh class does 
	/// the actual work, which is done in multiple threads.
	/// </para>
	/// </remarks>
	class PSReadMapEv  : IPSProcSectMT
	{
		PSReadMapTh[] m_proc;

		#region Configuration Information
		bool m_MakeMap;
		bool m_MakeEV;

		PSC3DHeader m_header;
		PSRayInfo m_rays;
		PSC3DPass[] m_pass;

		#endregion

		#region Metrology
		double[,] m_xt;		// these are unit values
		#endregion

		#region File Description
		PSSectItem[] m_sects;
		int m_MaxSectItem;
		#endregion


		#region  Express View Expansion

		IScanPicCS m_pars;
		RSPadM m_rsp;
		MemS m_apic;
		int m_NX, m_NY;
		#endregion

		#region Second Head Information

		PSSecondHead m_SHead = new PSSecondHead();

		#endregion

		#region Constructor

		internal PSReadMapEv(IScanPicCS _EVPars, PSC3DHeader _header, PSC3DFile _file, bool _makeMap, int nt)
		{
			m_proc = new PSReadMapTh[nt];
			m_rays = _file.Rays;
			m_header = _header;
			m_MakeMap = _makeMap;
			m_MakeEV  = _EVPars != null;
			if (m_MakeEV)
			{
				m_pars = _EVPars;
				m_rsp = new RSPadM(m_pars.GridRect);
				m_rsp.AddBedS("A");
				m_rsp.AddBedB("Mask");
				m_apic = (MemS)m_rsp.GetBedArray("A");
				m_NX = m_apic.NX;
				m_NY = m_apic.NY;
			}
			if (m_MakeMap)
			{
				m_xt = new double[m_rays.NFreq, 4];
				m_sects = new PSSectItem[100];
				m_MaxSectItem = 0;
			}
			for (int i=0; i<nt; i++)
				m_proc[i] = new PSReadMapTh(this, i, _makeMap, _EVPars != null);
			m_pass = new PSC3DPass[m_rays.NPass];
			for (int i=0; i<m_rays.NPass; i++)
				m_pass[i] = new PSC3DPass(_file, i);
		}
		#endregion

		#region IPSProcSectMT Methods

		/// <summary>
		/// The number of threads
		/// </summary>
		public int NThread 
		{
			get { return m_proc.Length; }
		}


		/// <summary>
		/// Returns the thread object
		/// </summary>
		public IPSProcSectTh GetThread(int _n) { return (IPSProcSectTh)m_proc[_n]; }

		#endregion


		public int VRes { get { return m_header.GetVRes().IUnits; } }

		/// <summary>
		/// Handles session steps that occur at the end of a pass
		/// </summary>
		/// <param name="tag"> The tag of the pass: the tens digit gives the 0-based pass
		/// number, the units digit the section type.</param>
		public void EndPass(int tag)
		{
			// The tag is read as units digit for the section type and tens digit for the pass.
			// Type 3 ends crosstalk accumulation and type 4 ends the map sections.
			int npass = (tag / 10 ) % 10;
			int ty = tag%10;
			if (npass >= m_rays.NPass)
				return;
			int nf0;
			int nf = m_rays.FreqsForPass(npass, out nf0);
			// Find the average location of the crystal image
			if (m_MakeMap)
			{
				if (ty == 3)
				{
					// Add a laser surface in from this thread (each thread will do this)
					foreach (PSReadMapTh th in m_proc)
					{
						double[,] xt = th.XT;
						for (int j=0; j<nf; j++)
						{
							for (int i=0; i<4; i++)
								m_xt[j+nf0, i] += xt[j,i];
						}
						th.ClearXT();
					}
					for (int i=0; i<nf; i++)
					{
						int j = i +nf0;
						double np = m_xt[j, 3];
						// With no points the divisor is 1, so the averages become 0 instead of
						// NaN.
						if (np == 0) np = 1;
						double ax = m_xt[j,0]/np;
						double ay = m_xt[j,1]/np;
						// The spread is sqrt(E[r^2] - |mean|^2), clamped at 0 against rounding
						// below zero.
						double v = Math.Sqrt(Math.Max(0, m_xt[j,2]/np-(ax*ax+ay*ay)));
						Rays.SetXT(i+nf0, MyMath.Round(ax), MyMath.Round(ay));
						m_pass[npass].SetXT(i, MyMath.Round(ax), MyMath.Round(ay), MyMath.Round(v));

						LogWin.Default.LogMaint.WriteLine("Freq {0}: {4} points, XT=({1:F2},{2:F2}), XTD={3:F3}",
							Rays.GetFCorr(j).Name, ax/0x10000, ay/0x10000, v/0x10000, np);
	
					}
				}
				else if (ty == 4)
				{
					// The live section array is copied into the pass and then cleared, since it is
					// reused for the next pass.
					PSSectItem[] old = new PSSectItem[m_MaxSectItem];
					int i;
					for (i=0; i<m_MaxSectItem; i++)
						old[i] = m_sects[i];
					m_pass[npass].NSect = m_MaxSectItem;
					m_pass[npass].Sects = old;
					m_pass[npass].Close();
					for (i=0; i<m_sects.Length; i++) m_sects[i] = null;
					m_MaxSectItem = 0;

					double[] hfstat = null;
					foreach (PSReadMapTh th in m_proc)
					{
						double[] ths = th.GetHFStat();
						// The first thread with a nonzero count (index 6) becomes the base array;
						// later threads are merged by sum, min or max per field. The base array is
						// updated in place.
						if (hfstat == null || hfstat[6] == 0) hfstat = ths; 
						if (ths != null && ths[6] != 0)
						{
							hfstat[0] += ths[0];
							hfstat[1] = Math.Min(hfstat[1], ths[1]);
							hfstat[2] = Math.Max(hfstat[2], ths[2]);
							hfstat[3] += ths[3];
							hfstat[4] = Math.Min(hfstat[4], ths[4]);
							hfstat[5] = Math.Max(hfstat[5], ths[5]);
							hfstat[6] += ths[6];
						}
						m_SHead.Add(th.SHStat);
					}
					if (hfstat != null && hfstat[6] != 0)
					{
						LogWin.Default.LogMaint.WriteLine("HF: Avg=({0:F2},{1:F2}),Min=({2:F2},{3:F2}),Max=({4:F2},{5:F2})",
							hfstat[0]/hfstat[6]/0x10000, hfstat[3]/hfstat[6]/0x10000,
							hfstat[1]/0x10000, hfstat[4]/0x10000,
							hfstat[2]/0x10000, hfstat[5]/0x10000);
					}
					m_SHead.PrintStat(false);
				}
			}
		}

		/// <summary>
		/// Called at the completion of a file that contains multiple passes.
		/// </summary>
		public void Close(int tag)
		{
			if (m_MakeMap) EndPass(tag);
			if (m_MakeEV)
			{
				for (int j=0; j<m_NY; j++)
				{
					int iy0 = -1; int v0 = 0;
					for (int i=0; i<m_NX; i++)
					{
						int v1 = m_apic[i,j];
						if (v1 > 0)
						{
							// Gaps of 1 to 9 empty pixels between filled pixels in a row are
							// filled by linear interpolation. Because iy0 > 0 is required, a gap
							// that starts right after column 0 is not filled.
							if (iy0 > 0 && iy0 < i-1 && iy0 >= i-10)
							{
								double scal = (double)(v1-v0)/(i-iy0);
								for (int k=iy0+1; k<i; k++)
									m_apic[k,j] = (short)(v0+scal*(k-iy0));
							}
							iy0 = i; v0 = v1;
						}
					}
				}
			}
		}

		public void Abort()
		{
			LogWin.Default.LogEx.WriteLine("ReadMapEV -- Aborted"); 
			m_pass = null;
			m_rsp = null;
		}

		/// <remarks>
		/// EVPars can be null, for a non-explodant.
		/// </remarks>
		internal IScanPicCS EVPars
		{ get { return m_pars;} }

		internal PSRayInfo Rays
		{ get { return m_rays;} }

		internal PSC3DPass[] PassInfo
		{ get { return m_pass; } }

		internal void AddEVLine(int[,] line, int a0, int a1)
		{
            lock (this)
            {
                for (int i = a0; i < a1; i++)
                    m_apic[line[i, 0], i] = (short)(line[i, 1] >> 16);
            }
		}

		internal RSPadCS ExpressView
		{
			get
			{
				if (m_rsp == null) return null;
				return new RSPadCS(m_rsp, m_pars);
			}
		}

        internal int[,] GetSecondHead()
        {
            return m_SHead.PrintStat(true);
        }


		internal void  AddSectItem(int _ord, PSSectItem _si)
		{
			lock(this)
			{
				// The array grows to 100 past the ordinal, since sections can arrive out of order
				// from several threads. Gaps stay null.
				if (_ord >= m_sects.Length)
				{
					PSSectItem[] n = new PSSectItem[_ord+100];
					for (int i=0; i<m_sects.Length; i++) n[i] = m_sects[i];
					m_sects = n;
				}
				m_sects[_ord] = _si;
				if (_ord >= m_MaxSectItem) m_MaxSectItem = _ord+1;
			}
		}
	}
}
