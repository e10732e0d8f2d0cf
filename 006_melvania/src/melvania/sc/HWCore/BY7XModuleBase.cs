/*
 * Drives a USB-attached scanner board: the constructor builds the USB and register transport, and
 * if the device is ready it downloads the main Xilinx microcode with retries. Subclasses supply
 * the register map through CreateMCBspRegisters and the microcode resource name through
 * GetXilMicroCodeName. StartDataStream and StopDataStream switch streaming, taking a different
 * path depending on bFIFOCTR_Supported. Other methods download ADC microcode and load the angular
 * filtering map. Each checks its result by reading back a status, version or checksum and retries
 * up to AngMapRetry times.
 */
namespace melvania.sc.HWCore {
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using melvania.lib.HWEnv;
	using melvania.lib;
	using melvania.lib.Interfaces;
	using melvania.lib.StreamFormats;

	public abstract class BY7XModuleBase: BYModule {
		/// <summary>
		/// Exact byte length LoadAngMap accepts (8192 bytes, 4096 16-bit words); it is also the
		/// value written to SPI address 0x00E0 after an ADC download.
		/// </summary>
		const int AngMapLength = 8  * 1024;
		/// <summary>
		/// Attempt limit shared by ReloadMicrocodeLoop, DownloadADCMicrocode and LoadAngMap.
		/// </summary>
		const int AngMapRetry = 8;
		/// <summary>
		/// Assigned only by the subclass's CreateMCBspRegisters, which the constructor calls before
		/// any register access.
		/// </summary>
		protected MCBspRegistersBase m_Registers;
		private MCBspUSB m_MCBsp;
		public  bool HardwareInitialized;
		private LVDSModule m_LVDS = null;
		public bool MicrocodeLoaded { get; protected set; }
		protected bool m_bIsoStarted = false;
		/// <summary>
		/// StartDataStream casts every element to CBUS_A, so adding any other type throws
		/// InvalidCastException when the stream starts.
		/// </summary>
		public ArrayList DataStream_A = new ArrayList();
		protected EmbUSB m_usb;
		/// <summary>
		/// InitSignals writes this to isoTST only in SequentialTest mode.
		/// </summary>
		private uint _DebugRate = 10;
		/// <summary>
		/// Default transfer size of 1 MiB, passed to SetXferSize by InitSignals.
		/// </summary>
		protected uint _RSize = 1024 * 1024;
		private bool m_MirSecondaryEncoderEnabled = false;
		private bool m_PanSecondaryEncoderEnabled = false;

		public virtual BY73Version MBoardVer {
			get {
				return m_BoardVer;
			}
		}

		public override bool XilinxLoaded() {
			// True only when both XTEST patterns pass.
			bool result = Registers.XTEST.Test(21811) && Registers.XTEST.Test(13141);
			return result;
		}
		/// <summary>
		/// Stops at the first attempt that returns true. An exception counts as a failed attempt
		/// and logs the USB error count, whose own read failure is caught. After all attempts fail,
		/// it throws unless in emulation mode.
		/// </summary>
		public void ReloadMicrocodeLoop() {
			bool downloaded = false;
			for (int loop = 0; loop < AngMapRetry; loop++) {
				try {
					downloaded = ReloadMicrocode();
					if (downloaded)
						break;
				} catch (Exception) {
					uint errors = 0;
					try {
						errors = m_usb.Errors;
						HWEnv.WriteLine("USB Error count {0} ", errors);
					} catch (Exception) {
						HWEnv.WriteLine("USB Error count read failed");
					}
					HWEnv.WriteErrorLine("ReloadMicrocode failed attempt{0} ", loop);
				}
			}
			if (!downloaded && !HWDebugging.EmulationMode)
				throw new Exception("ReloadMicrocode failed");
		}
		/// <summary>
		/// m_usb is created first because m_emb, passed to MCBspUSB, returns it.
		/// CreateMCBspRegisters must run before XilinxLoaded, which reads Registers.
		/// </summary>
		public BY7XModuleBase(BY73Version _ver, int _MaintCode) : base("BY73", _MaintCode) {
			m_usb = new EmbUSB(USBDevice.Instance);
			m_BoardVer = _ver;
			m_MCBsp = new MCBspUSB(m_emb);
			CreateMCBspRegisters();
			// Without a ready device the object is still built, but no microcode is loaded and
			// MicrocodeLoaded stays false.
			if (!USBDevice.Instance.Ready)
				return;
			HWEnv.WriteLine("Testing XilinxLoaded in BY73ModuleBase");

			bool loaded = XilinxLoaded();
			if (loaded)
				HWEnv.WriteLine("BY73 Xilinx Microcode Loaded");
			else
				HWEnv.WriteLine("BY73 Xilinx Not Loaded");

			// Runs whether or not XilinxLoaded reported true; that result is only logged.
			ReloadMicrocodeLoop();
		}
		public bool MirSecondaryEncoderEnabled {
			get {
				return m_MirSecondaryEncoderEnabled;
			}
			set {
				m_MirSecondaryEncoderEnabled = value;
			}
		}
		public bool PanSecondaryEncoderEnabled {
			get {
				return m_PanSecondaryEncoderEnabled;
			}
			set {
				m_PanSecondaryEncoderEnabled = value;
			}
		}
		public override IEMB m_emb { get { return m_usb; } }
		public override MCBspRegistersBase Registers {
			get { return m_Registers; }
		}
		protected abstract void CreateMCBspRegisters();
		public override IMCBSPHelper MCBsp {
			get { return m_MCBsp; }
		}
		public override LVDSModule LVDS {
			get { return m_LVDS; }
			set { m_LVDS = value; }
		}
		public override uint DebugRate {
			get { return _DebugRate; }
			set { _DebugRate = value; }
		}
		public override uint RSize {
			get { return _RSize; }
			set { _RSize = value; }
		}
		public override bool IsoInProgress { get { return false; } }
		public override int ScannerVersionN {
			get { return 0; }
		}
		public override int FirmwireVersionN {
			get { return 0; }
		}
		public override int ControllerVersionN {
			get { return 0; }
		}
		public override int ScannerRevNumN {
			get { return 0; }
		}
		public override IEMB Emb {
			get {
				return m_usb;
			}
		}

		public override bool InitializeHardware() {
			return base.InitializeHardware();
		}

		protected abstract string GetXilMicroCodeName();

		public override void StartDataStream() {
			HWEnv.Log.WriteLine("__________________StartDataStream");
			// Without FIFOCTR the transfer is rearmed through InitSignals; with it, clearing
			// ZERPTR below resumes the FIFO that StopDataStream stopped by setting ZERPTR.
			if (!bFIFOCTR_Supported) {
				InitSignals();
			}
			if (CommunicationModuleHelper.OnIsoStartCall != null) {
				CommunicationModuleHelper.OnIsoStartCall();
			}
			if (bFIFOCTR_Supported) {
				HWDebugging.Trace.DumpSPIRegisters = false;
				if (HWDebugging.Trace.DumpSPIRegisters) {
					VerifyRegisters("Prior To FIFOCTR.SetOff");
				}
				m_Registers.FIFOCTR.ZERPTR.SetOff();
				m_Registers.FIFOCTR.Sync();
			}
			Registers.CBUSCTR.MODE.ForcedValue = 2; // execute mode
			Registers.CBUSCTR.MODE.ForcedValue = 1;	// fill mode to load scheduler
			// Each queued address gets command 0xfe with both parameters zero, written while the
			// bus is in fill mode.
			foreach (CBUS_A adr in DataStream_A) {
				HWEnv.Log.WriteLine("Starting DataStream for ADR {0}", adr);
				Registers.CBUSXDAT1.Reset();
				Registers.CBUSXDAT2.Reset();
				Registers.CBUSXDAT1.CBUS_ADR.SValue = (uint)adr;
				Registers.CBUSXDAT1.CBUS_CMD.SValue = 0xfe;
				Registers.CBUSXDAT1.Sync();
				Registers.CBUSXDAT2.CBUS_P0.SValue = 0;
				Registers.CBUSXDAT2.CBUS_P1.SValue = 0;
				Registers.CBUSXDAT2.Sync();
			}
			// Mode 3 is set only after prescaler and delay are synced; VerifyRegisters later
			// expects MODE 3 and CBUSD_Enable 1.
			Registers.CBUSCTR.PRESC.SValue = 2;
			Registers.CBUSCTR.DELAY.SValue = 1;
			Registers.CBUSCTR.Sync();
			Registers.CBUSCTR.MODE.ForcedValue = 3; // free running mode
			Registers.DATCSR.ADC_Enable.SetOn();
			Registers.DATCSR.ANG0_Enable.SetOn();
			Registers.DATCSR.ANG1_Enable.SetOn();
			Registers.DATCSR.CBUSD_Enable.SetOn();
			Registers.DATCSR.Xtim_Enable.SetOff();
			Registers.DATCSR.Sync();
			if (HWDebugging.Trace.DumpSPIRegisters) {
				VerifyRegisters("After init in StartDataStream");
				MCBsp.DumpReg();
			}
			m_bIsoStarted = true;
			if (HWDebugging.Trace.DumpSPIRegisters) {
				VerifyRegisters("After Stream started in StartDataStream");
				MCBsp.DumpReg();
			}
			// The secondary encoder flags are read on every start, so a change takes effect at the
			// next StartDataStream; the second Sync writes ANG2 and ANG3.
			if (MirSecondaryEncoderEnabled) {
				Registers.DATCSR.ANG2_Enable.SetOn();
			} else {
				Registers.DATCSR.ANG2_Enable.SetOff();
			}
			if (PanSecondaryEncoderEnabled) {
				Registers.DATCSR.ANG3_Enable.SetOn();
			} else {
				Registers.DATCSR.ANG3_Enable.SetOff();
			}
			Registers.DATCSR.Sync();
		}
		public override void StopDataStream() {
			HWEnv.Log.WriteLine("_______________StopDataStream");
			// Without FIFOCTR, clearing isoGO is the whole stop.
			if (!bFIFOCTR_Supported) {
				m_emb[EMB.isoGO] = 0;
				return;
			}
			if (HWDebugging.Trace.DumpSPIRegisters) {
				VerifyRegisters("Before Stream suspended in StopDataStream");
				MCBsp.DumpReg();
			}
			m_Registers.FIFOCTR.ZERPTR.SetOn();
			m_Registers.FIFOCTR.Sync();
			m_bIsoStarted = false;
		}
		public override void InitSignals() {
			// isoGO is cleared first, so the transfer size and the SDRAMinit pulse are applied
			// with the transfer stopped; it is then set to 1 for SequentialTest or 2 otherwise.
			m_emb[EMB.isoGO] = 0;
			if (IsoMode == IsoType.SequentialTest) {
				m_emb[EMB.isoTST] = DebugRate;
			}
			USBDevice.Instance.USB.SetXferSize(130, (int)RSize);
			Registers.ISOCSR.SDRAMinit.ForcedValue = 1;
			Registers.ISOCSR.SDRAMinit.ForcedValue = 0;
			m_emb[EMB.isoGO] = (uint)(IsoMode == IsoType.SequentialTest ? 1 : 2);
		}
		/// <summary>
		/// Only logs the outcome; a mismatch neither throws nor changes any state.
		/// </summary>
		public void VerifyRegisters(string _where) {
			bool fail = false;
			HWEnv.Log.WriteLine("---------------------------------------------------------------");
			HWEnv.Log.WriteLine("VerifyRegisters start at {0}", _where);
			if (m_Registers.CBUSCTR.MODE.HValue != 3) {
				fail = true;
				HWEnv.Log.WriteLine("CBUSCTR.MODE == 3 test failed");
			}
			if (m_Registers.DATCSR.CBUSD_Enable.HValue != 1) {
				fail = true;
				HWEnv.Log.WriteLine("DATCSR.CBUSD_Enable == 1 test failed");
			}
			m_Registers.CBUSCTR.ReportRegister();
			m_Registers.DATCSR.ReportRegister();
			m_Registers.ISOCSR.ReportRegister();
			HWEnv.Log.WriteLine("VerifyRegisters failed = {0} at {1}", fail, _where);
		}
		public override melvania.lib.HWEnv.TimeStamp PrepareForScan() {
			if (!HardwareInitialized)
				InitializeHardware();
			// m_LVDS is null until the LVDS setter runs, so it must be assigned before this call.
			m_LVDS.PrepareForScan();

			Registers.ASTRM[0].Sync();
			Registers.ASTRM[1].Sync();
			return base.PrepareForScan();
		}

		public override bool DownloadADCMicrocode(byte[] XilCode, LVDSModule ba83) {
			bool success = false;
			// Returns the result of the last attempt; a null XilCode fails every attempt.
			for (int loop = 0; loop < AngMapRetry; loop++) {
				success = DownloadADCMicrocode1(XilCode, ba83);
				if (success) break;
				HWEnv.WriteErrorLine("DownloadADCMicrocode1 failed attempt{0}", loop);
			}
			return success;
		}
		bool DownloadADCMicrocode1(byte[] XilCode, LVDSModule ba83) {
			try {
				bool success = true;
				IMCBSPHelper mcbsppr = MCBsp;
				bool restoreTrace = false;

				// A null code skips the download but still does the two status reads below and
				// returns false.
				if (XilCode != null) {
					m_emb[EMB.MCBSPCSR] = 46;  // enable external fifo

					Registers.ADCCMD.CCLK_Divider.SValue = 1;  // normal speed
					Registers.ADCCMD.LoadEnable.SValue = 1;
					Registers.ADCCMD.XIL_PROG.ForcedValue = 1;
					Registers.ADCCMD.XIL_PROG.ForcedValue = 0;
					uint whichADC = Registers.ADCCMD.DONE.HResult;

					HWDebugging.PushTrace();
					restoreTrace = true;
					HWDebugging.Trace.SPItrace = false;
					HWDebugging.Trace.EMBtrace = false;

					HWEnv.WriteLine(String.Format(" ADC{0} XILINX microcode {1:D3}.{2:D3} download begins\r", whichADC, XilCode[XilCode.Length - 1], XilCode[XilCode.Length - 2]));

					// The last two bytes are the version printed above and are not sent; for
					// example, a 1000-byte image sends 998 bytes.
					success = success && Registers.ADCDAT.SendPacketSwap(XilCode, (uint)(XilCode.Length - 2));

					Registers.ADCCMD.LoadEnable.ForcedValue = 0;
					// The download counts only if DONE reads back 1 after LoadEnable is cleared.
					success = success && Registers.ADCCMD.DONE.HResult == 1;

					m_emb[EMB.MCBSPCSR] = 26;  // disable external fifo

					if (success) {
						mcbsppr.SpiRead(0x00E0);
						mcbsppr.SpiWrite(0x00E0, AngMapLength);
						mcbsppr.SpiRead(0x003F);
					}
					if (success) {
						// After writing 0x2080, polls address 0x0020 up to 100 times until both
						// bits of 0x0C00 are set; otherwise the attempt fails.
						success = mcbsppr.SpiWrite(0x0020, 0x2080);
						int cnt = 100;
						int status = 0;
						while (cnt > 0)
						{
							ushort mask = mcbsppr.SpiRead(0x0020);
							status = mask;
							if ((mask & 0x0c00) == 0x0C00)
								break;
							cnt--;
						}
						if (cnt <= 0 || status < 0)
							success = false;
					}
					if (success) {
						// A read of 0 or 0xffff from 0x003F fails the attempt.
						int crc = mcbsppr.SpiRead(0x003F);
						if (crc == 0 || crc == 0xffff)
							success = false;
					}
					if (success) {
						HWEnv.WriteLine(" ADC XILINX microcode download completed");
					} else {
						HWEnv.WriteLine(" ADC XILINX microcode download FAILED");
					}
				} else {
					success = false;
				}
				// These two reads run on every path that does not throw.
				mcbsppr.SpiRead(0x0020);
				mcbsppr.SpiRead(0x0020);

				if (restoreTrace)
					HWDebugging.PopTrace();

				if (success)
					HWEnv.WriteLine(" ADC XILINX microcode downloaded successfully");
				else
					HWEnv.WriteLine(" ADC XILINX microcode download FAILED");
				return success;
			} catch (Exception ex) {
				HWEnv.TraceError(ex);
				return false;
			}

		}

		/// <summary>
		/// l is the image length, and its last two bytes give the version that is logged. A fixed
		/// 8-byte pattern is written to one flash address, then the whole image to another. Each
		/// later step runs only if all earlier ones succeeded.
		/// </summary>
		private bool DownLoadXilinx(uint l, byte[] XilCode) {
			bool status = true;
			uint ver1 = XilCode[l - 1];
			uint ver2 = XilCode[l - 2];
			HWEnv.WriteLine(String.Format(" BY73 XILINX microcode v{0:D3}_{1:D3} download begins", ver1, ver2));

			if (status) {
				uint zeroVector = 0x58500000u;
				m_usb[EMB.FLASHADDR] = zeroVector;
				byte[] zeroData = { 0x55, 0x55, 0xAA, 0xAA, 0x00, 0xFF, 0xAA, 0xAA };
				status = status && m_usb.USBAsync.USB.ControlWrite(
					32,
					0, 0,
					(uint)zeroData.Length, zeroData);
			}

			if (status) {
				uint key000 = 0x58570000u;
				m_usb[EMB.FLASHADDR] = key000;
				status = status && m_usb.USBAsync.USB.ControlWriteX(
					32,
					0, 0,
					l, XilCode);
			}

			if (status) {
				byte[] stateReg = new byte[1];
				status = status && m_usb.USBAsync.USB.ControlRead(37, 0, 0, (uint)stateReg.Length, stateReg);
				// Bit 0x80 of the status byte must be set.
				status = status && (stateReg[0] & 0x80) != 0;
			}

			if (status) {
				// Replaces the image's version bytes with the ones read back, so the final log
				// shows the hardware version; each half must lie in 1..254.
				ver1 = Registers.VERnum.VERh.HValue;
				ver2 = Registers.VERnum.VERl.HValue;
				if (ver1 <= 0 || ver1 >= 255) status = false;
				if (ver2 <= 0 || ver2 >= 255) status = false;
			}
			if (status) {
				Emb[EMB.MCBSPCSR] = 12;  // signal of the done
			}
			if (status) {
				HWEnv.WriteLine(String.Format(" BY73 XILINX microcode v{0:D3}_{1:D3} download completed successfully", ver1, ver2));
			} else {
				HWEnv.WriteLine(String.Format(" BY73 XILINX microcode v{0:D3}_{1:D3} download FAILED", ver1, ver2));
			}
			return status;

		}

		/// <summary>
		/// Returns false if the device is not ready before or after the download; MicrocodeLoaded
		/// is updated only when the device is still ready afterwards.
		/// </summary>
		public override bool ReloadMicrocode() {
			if (!USBDevice.Instance.Ready)
				return false;
			bool success = true;
			string name = GetXilMicroCodeName();
			byte[] XilinxMicrocode = CommunicationModuleHelper.ReadCodeResource(name);
			if (success) {
				HWEnv.WriteLine(" Start downloading BY73 XIL microcode {0}", name);
				success = success && DownLoadXilinx((uint)(XilinxMicrocode.Length), XilinxMicrocode);
			}
			if (!USBDevice.Instance.Ready) {
				HWEnv.WriteLine(" USB Device Instance not ready after BY73 XIL Microcode download");
				return false;
			}

			HWEnv.WriteLine(" BY73 EMB_SERNUM = {0} = 0x{0:x}", Emb[EMB.SSERNUM]);
			MicrocodeLoaded = success;
			if (Registers.AROTH != null)
				Registers.AROTH[1].ABpol.ForcedValue = (ushort)((MaintCode >> 1) & 1);  // correct angle measurements for reverse fiber operation
			return success;
		}
		public override bool InitHW_AngMap(int maxX, int maxY) {
			ulong one = 1;
			// Each coefficient is round(2^31 / max), cut to 16 bits by the ushort cast; for
			// example, maxX = 65536 gives 32768.
			double _scale = (one << 31);
			uint xScale = (uint)Math.Round(_scale / maxX);
			uint yScale = (uint)Math.Round(_scale / maxY);
			Registers.AMAPinv[0].COEFF.ForcedValue = (ushort)xScale;
			Registers.AMAPinv[1].COEFF.ForcedValue = (ushort)yScale;
			return true;
		}

		public override bool EnbAngMap {
			get { return m_EnbAngMap; }
			// m_EnbAngMap is stored first; the same bit then goes to all five AFILTMSK enables.
			set {
				m_EnbAngMap = value;
				ushort bits;
				if (value)
					bits = 0x1;
				else
					bits = 0x0;
				Registers.AFILTMSK.ANG0_Enable.ForcedValue = bits;
				Registers.AFILTMSK.ANG1_Enable.ForcedValue = bits;
				Registers.AFILTMSK.ANG2_Enable.ForcedValue = bits;
				Registers.AFILTMSK.ANG3_Enable.ForcedValue = bits;
				Registers.AFILTMSK.ADC_Enable.ForcedValue = bits;
			}
		}
		public override bool LoadAngMap(byte[] mask) {
			uint maskLength = (uint)mask.Length;
			byte[] _buf = mask;
			// Only an exact 8192-byte array is accepted; the same buffer is resent on each retry.
			if (maskLength != AngMapLength) {
				HWEnv.WriteLine("LoadAngMap-*SOFTWARE ERROR*-wrong length of the Angular Map Array");
				return false;
			}
			HWEnv.WriteLine("LoadAngMap: Number of bits in mask is {0} of {1}", BitCount(mask), maskLength * 8);
			for (int loop = 0; loop < AngMapRetry; loop++)
				if (LoadAngMap0(_buf, maskLength))
					return true;
			HWEnv.WriteLine("LoadAngMap-*ERROR*-failed to load Angular Map Array");
			return false;  // didn't make it
		}

		/// <summary>
		/// Counts set bits by clearing the lowest set bit of each byte until it is zero; for
		/// example, 0xB0 (10110000) takes three passes.
		/// </summary>
		int BitCount(byte[] arr) {
			int total = 0;
			foreach (byte b in arr) {
				byte v = b;
				while (v != 0) {
					v &= (byte)(v - 1);
					total++;
				}
			}
			return total;
		}

		// Scanner Angular Map Array download
		protected bool LoadAngMap0(byte[] _buf, uint _len) {
			bool success = true;
			// CLR is written before the words are sent; the CSM read back afterwards must equal
			// AngMapCSM of the same buffer.
			Registers.AMAPcsm.CLR.ForcedValue = 0;
			for (uint w = _len / 2, i = 0; i < w; i++) {
				// Bytes are paired little-endian, so 0x34 followed by 0x12 gives 0x1234; an odd
				// trailing byte is never sent.
				uint lo = _buf[i * 2];
				uint hi = _buf[i * 2 + 1];
				uint data = lo | (hi << 8);
				Registers.AMAPdata.XMT.ForcedValue = (ushort)data;
			}

			uint wrdCSM = AngMapCSM(_buf, _len);
			uint hrdCSM = Registers.AMAPcsm.CSM.HValue;
			if (wrdCSM != hrdCSM) {
				HWEnv.WriteLine("LoadAngMap-*WARNING*-transmission error (wrong checksum)");
				success = false;
			} else if (success) {  // loading Angular filtering bit map
				HWEnv.WriteLine("LoadAngMap-*SUCCESS*-angular filtering bit map successfully loaded");
			}
			return success;
		}

		/// <summary>
		/// Sums the XOR of each 16-bit data word with an address term and keeps the low 16 bits.
		/// For word 0x123 the term is 0x123 | (0x3 &lt;&lt; 12) = 0x3123. It must match the word
		/// pairing used in LoadAngMap0.
		/// </summary>
		protected uint AngMapCSM(byte[] _buf, uint _len) {
			uint CSM = 0;

			for (uint _wc = _len / 2, i = 0; i < _wc; i++) {
				uint d1 = _buf[i * 2];
				uint d2 = _buf[i * 2 + 1];
				uint data = d1 | (d2 << 8);
				uint addr = (i & 0xfff) | ((i & 0xf) << 12);
				CSM += addr ^ data;
			}
			return (CSM & 0xffff);
		}
	}
}
