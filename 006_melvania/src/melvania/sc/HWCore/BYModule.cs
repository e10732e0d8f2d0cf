namespace melvania.sc.HWCore {
	using System;
	using System.Diagnostics;
	using melvania.lib.HWEnv;
	using melvania.lib;
	using melvania.lib.StreamFormats;


	/// <summary>
	/// Base for the acquisition board module; the LVDS phase calibration and the phase selection
	/// live here, and the concrete board types supply registers, transport and firmware loading.
	/// </summary>
	public abstract class BYModule: ModuleBase, IMCBspModule, ICommunicationModule {
		public abstract IEMB m_emb { get; }
		protected int MaintCode;
		private bool m_bFIFOCTR_Supported;

		public void IsoPause() {
			throw new  System.ApplicationException("IsoPause not Defined");
		}
		public void IsoResume() {
			throw new System.ApplicationException("IsoResume not Defined");
		}
		public void ReadRawBulkSync(int len) {
			throw new  System.ApplicationException("ReadRawBulkSync not Defined");
		}
		public bool bFIFOCTR_Present {
			get {
				// When the low 24 bits of the version register are all zero the version sits in
				// the top byte, so it is shifted down before the comparison against 16.
				int verReg = (int)Emb.ReadEmb(EMB.PGMVER);
				if ((verReg & 0x00ffffff) == 0) {
					verReg = verReg >> 24;
				}
				return verReg >= 16;
			}
		}
		public bool bFIFOCTR_Supported {
			get { return m_bFIFOCTR_Supported; }
			// The flag can only be set when the hardware reports FIFOCTR support; setting true on
			// an older board leaves it false.
			set { m_bFIFOCTR_Supported = bFIFOCTR_Present & (value); }
		}
		public virtual IMCBSPHelper InitRegistersTransport() {
			return MCBsp;
		}
		public IRegisterTransport MCBSPTransport {
			get {
				// The transport is created lazily, and only once MCBsp exists, so this returns
				// null until then.
				if (m_MCBspTransport == null && MCBsp != null) {
					m_MCBspTransport = new MCBSPTransport(MCBsp);
				}
				return m_MCBspTransport;
			}
		}

		// ===================================================================
		public abstract MCBspRegistersBase Registers { get; }
		protected IRegisterTransport m_MCBspTransport = null;
		public abstract IMCBSPHelper MCBsp { get; }
		public abstract LVDSModule LVDS { get; set;  }
		private IsoType m_Iso;
		protected bool m_EnbAngMap = false;
		protected BY73Version m_BoardVer;


		public abstract bool XilinxLoaded();
		public abstract bool ReloadMicrocode();
		public abstract void StartDataStream();
		public abstract void StopDataStream();
		public abstract void InitSignals();
		public abstract bool IsoInProgress { get; }
		public abstract IEMB Emb { get; }
		public abstract uint RSize { get; set; }
		public abstract uint DebugRate { get; set; }
		public void Zero_LVDSstatisticsWork() {
			Registers.ADCCMD.STATMD.ForcedValue = 0;
			// Pulsing STATCLR 1 then 0 clears the counters; STATMD 0 selects work mode before the
			// clear.
			Registers.ADCCMD.STATCLR.ForcedValue = 1;
			Registers.ADCCMD.STATCLR.ForcedValue = 0;
		}
		public void Zero_LVDSstatisticsTest() {
			Registers.ADCCMD.STATMD.ForcedValue = 1;
			Registers.ADCCMD.STATCLR.ForcedValue = 1;
			Registers.ADCCMD.STATCLR.ForcedValue = 0;
		}
		public int[] Get_LVDSstatistics() {
			uint msgcnt = Registers.LVDSSTAT.MSGCNT.HValue;
			uint errcnt = Registers.LVDSSTAT.ERRCNT.HValue;
			// Both counters are cut to 16 bits; element 0 is errors and element 1 is messages, and
			// callers index them in that order.
			return new int[] { (int)errcnt & 0xffff, (int)msgcnt & 0xffff };
		}
		/// <summary>
		/// Sweeps all 16 phases, picks the centre of the widest error-free window, then steps back
		/// to it from reset and checks that it measures zero errors. EMU, ExternalOutputEnable and
		/// statistic mode are restored whether or not calibration succeeds.
		/// </summary>
		public bool CalibrateLVDS() {
			bool success = true;
			Registers.ADCCMD.STATMD.ForcedValue = 1;  // statistic mode ON
			uint extEnb = Registers.ISOCSR.ExternalOutputEnable.SValue;
			Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
			// Toggling the output enable and the LVDS enable restarts the link, so that phase
			// stepping begins from a known position.
			Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;
			Registers.ADCCMD.LVDSEnable.ForcedValue = 0;
			Registers.ADCCMD.LVDSEnable.ForcedValue = 1;
			LVDSModule lm = LVDS;
			uint EMUstate = lm.GetMainCSR().EMU.SValue;
			lm.GetMainCSR().EMU.ForcedValue = 3;
			IMCBSPHelper mcbsppr = MCBsp;
			mcbsppr.DumpReg();
			//  Begin with a simple test, whether was able to find any phase with 0 error rate
			HWEnv.WriteLine("CalibrateLVDS() -- started");
			double[] PhaseMap = new double[16];
			// Each measurement is followed by one phase increment, so PhaseMap[n] is the rate
			// after n steps; a failed DCM lock stops the sweep early and leaves the remaining
			// entries at 0.
			for (int phase = 0; success && phase < 16; phase++) {
				PhaseMap[phase] = MeasureLVDS(phase);
				success = success && LVDSpsinc();
			}

			int maxPhase = 16;
			// Maintenance bit 0 makes phase 15 count as erroneous, which keeps it out of any zero
			// window.
			if ((MaintCode & 1) != 0) {
				PhaseMap[15] += 0.01;    // increase amount of errors on 15th phase
			}

			int bestPhase = FindBestPhase(PhaseMap, maxPhase);
			if (bestPhase >= 0) {
				HWEnv.WriteLine("CalibrateLVDS: phase={0} is good", bestPhase);
			} else {
				HWEnv.WriteLine("CalibrateLVDS --*FAILED*-- can not find error-free phase");
				success =  false;
				// Phase 0 is used as a fallback, so the restore and re-measure steps below still
				// run.
				bestPhase = 0;
			}

			// reset LVDS to begin measurements from negative clock edge 
			Registers.ADCCMD.LVDSEnable.ForcedValue = 0;
			Registers.ADCCMD.LVDSEnable.ForcedValue = 1;
			// Phase shifting is relative only, so after the reset the DCM has to be stepped
			// bestPhase times to reach the chosen phase.
			for (int phase = 0; success && phase < bestPhase; phase++) {
				success = success && LVDSpsinc();
			}
			double error_rate = MeasureLVDS(bestPhase);
			if (error_rate > 0.0) {  // error rate must be 0 all the time because we choose center of window
				if (success) {	// do not reset success
					HWEnv.WriteLine("CalibrateLVDS() --*FAILED*-- the result is not stable!");
					success = false;
				}
			}

			// restore EMU
			lm.GetMainCSR().EMU.ForcedValue = (ushort)EMUstate;
			Registers.ADCCMD.STATMD.ForcedValue = 0; // statistic mode OFF
			Registers.ISOCSR.ExternalOutputEnable.ForcedValue = (ushort)extEnb;
			Zero_LVDSstatisticsWork();
			HWEnv.WriteLine("CalibrateLVDS() -- finished");
			return success;
		}
		// need to do this after microcode is down       	
		protected bool LVDSpswait() {
			// Busy-polls DCMOK at most 10 times with no delay in between, so the timeout depends
			// on register read latency.
			int cnt = 10;
			while (cnt > 0 && Registers.ADCCMD.DCMOK.HValue == 0 )
			{
				cnt--;
			}
			if (cnt <= 0) {
				HWEnv.WriteLine("LVDSpswait() -*ERROR*- PLL/DCM failed to lock");
			}
			return cnt > 0;
		}
		protected bool LVDSpsinc() {
			bool success = true;
			// Waits for lock before raising PSINC, between raising and lowering it, and after
			// lowering it; any lock failure makes the whole step fail.
			success = success && LVDSpswait();
			Registers.ADCCMD.PSINC.ForcedValue = 1;
			success = success && LVDSpswait();
			Registers.ADCCMD.PSINC.ForcedValue = 0;
			success = success && LVDSpswait();
			return success;
		}

		/// <summary>
		/// Measures error rate for particular phase
		/// </summary>
		/// <param name="phase">phase to be measured</param>
		/// <returns> error rate ( error count / message count)</returns>
		public double MeasureLVDS(int phase) {
			// 0xff is used as a "not yet valid" sentinel; polling continues until both counters
			// differ from it or 300 reads have been made.
			int msgcnt = 0xff;
			int errcnt = 0xff;
			bool savedEMBtrace = HWDebugging.Trace.EMBtrace;
			// Tracing is turned off during the poll loop so it does not log up to 300 register
			// reads; the previous settings are restored afterwards.
			HWDebugging.Trace.EMBtrace = false;
			bool savedSPItrace = HWDebugging.Trace.SPItrace;
			HWDebugging.Trace.SPItrace = false;
			Zero_LVDSstatisticsTest();
			int loopCnt = 300;
			do {
				int[] sta = Get_LVDSstatistics();
				msgcnt = sta[1];
				errcnt = sta[0];
			} while ((msgcnt == 0xff || errcnt == 0xff) && (--loopCnt) > 0);
			HWDebugging.Trace.EMBtrace = savedEMBtrace;
			HWDebugging.Trace.SPItrace = savedSPItrace;
			double ret = 0;
			if (errcnt == 0) {
				if (msgcnt == 0) {
					// No messages at all is reported as rate 255, far above any real ratio, so a
					// lost signal is never mistaken for a good phase.
					ret = 0xff;     // signal is lost
				} else {
					ret = 0;        // no error, but there are messages
				}
			} else {
				if (msgcnt == 0)
					ret = 0xff;
				else
					ret = (double)errcnt / (double)msgcnt;
			}
			HWEnv.WriteLine("N = {0} msg = {1}, err = {2}, rate = {3}", phase, msgcnt, errcnt, ret);
			return ret;
		}
		/// <summary>
		/// Returns -1 when no zero-error window is found. Indexing wraps at maxPhase, so a window
		/// may run past the end. Example: rates 1,0,0,0,2,... give window length 4 starting at 0,
		/// centre offset 2, so phase 2 is returned. If every entry is zero the inner loop never
		/// ends.
		/// </summary>
		public static int FindBestPhase(double[] PhaseMap, int maxPhase) {
			// Find all phase intervals where error rate is 0
			// if found interval then assume it is stable 
			// and evaluate its center and width
			// Choose the best phase
			// if there are multiple widest intervals then choose one whith lowest error rate
			// otherwise the first widest interval is chosen 
			// return index of the best phase 
			double bestError = 1000;
			int bestPhase = 0;
			int bestLength = 0;
			int phase = 0;
			while (phase < maxPhase) {
				double error = PhaseMap[phase];
				if (error == 0.0) {
					phase++;
				} else {
					int length = 1;
					double rate;
					// Counts the erroneous start phase plus the following zero phases; length - 1
					// is the number of error-free phases.
					while ((rate = PhaseMap[(phase + length) % maxPhase]) == 0.0) {
						length++;
					}
					int center = length / 2;
					int centerIndex = phase + center;
					double centerRate = error;
					if ((length % 2) == 0) {
						centerRate += rate;
					} else {
						// If length is odd then there are two candidates for center
						// shift central index toward the neighbour with the lower error rate
						if (error > rate) {
							centerIndex++;
							centerRate = rate;
						}
					}
					// Windows are ranked by half-width; on a tie the lower bounding error rate
					// wins, and the first such window is kept.
					if ((center > bestLength) || (center == bestLength && centerRate < bestError)) {
						bestLength = center;
						bestError = centerRate;
						bestPhase = (centerIndex) % maxPhase;
					}
					phase += length;
				}
			}
			bool success = bestLength > 0;
			if (success) {
				return bestPhase;
			}
			return -1;
		}
		public BYModule(string name, int _MaintCode) : base(name) {
			MaintCode = _MaintCode;
		}
		public melvania.lib.StreamFormats.FramePaddingType FramePadding() {
			return melvania.lib.StreamFormats.FramePaddingType.None;
		}

		public override bool InitializeHardware() {
			return true;
		}
		public IsoType IsoMode {
			get { return m_Iso; }
			set { m_Iso = value; }
		}
		public virtual int ScannerVersionN {
			get {
				return 0;
			}
		}
		public virtual int FirmwireVersionN {
			get {
				return 0;
			}
		}
		public virtual int ControllerVersionN {
			get {
				return 0;
			}
		}

		public virtual bool LoadAngMap(byte[] mask) {
			return true;
		}
		public virtual bool InitHW_AngMap(int maxX, int maxY) {
			return true;
		}

		public virtual bool EnbAngMap {
			get { return m_EnbAngMap; }
			set { m_EnbAngMap = value; }
		}

		public int ScannerIdN {
			get {
				if (EmulationMode)
					return 0;
				return (int)Emb[EMB.SSERNUM]; 
			}
		}

		public virtual int ScannerRevNumN {
			get {
				return 0;
			}
		}
		public int CBUSWait {
			get {
				return 0;
			}
		}
		public int CBUSTimeOut {
			get {
				return 0;
			}
		}

		public virtual bool DownloadADCMicrocode(byte[] XilCode, LVDSModule ba83) {
			return false;
		}

	}
}
