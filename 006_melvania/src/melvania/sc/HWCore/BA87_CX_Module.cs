using System;
using melvania.lib;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// Adds converter phase alignment to module activation. Activation retries up to
	/// MaxPhaseAttempts times until both converters report a usable phase.
	/// </summary>
	public abstract class BA87_CX_Module : BA_CX_Module
	{
		private const int MaxPhaseAttempts = 8;
		protected IBA87Download fbDownloadEnable = null;
		protected IMCBSPHelper RegistersBBUS = null;
		private bool m_PhaseFound = false;

		public IBA87Download FbDownloadEnable
		{
			set { fbDownloadEnable = value; }
		}

		protected BA87_CX_Module(IMCBspModule m, BAVersion _ver, string _name)
			: base(m, _ver, _name)
		{ }

		/// <summary>
		/// Initialize the Registers interface port for the module 
		/// </summary>
		/// <returns></returns>
		public override IMCBSPHelper InitRegistersTransport()
		{
			// The BBUS transport is created once and reused by every later call.
			if (RegistersBBUS == null)
			{
				RegistersBBUS = new BBUS(Digital);
			}
			return RegistersBBUS;
		}

		public new BA87_CX_CommonRegisters CommonRegisters
		{ get { return (BA87_CX_CommonRegisters)_RegistersCommon; } }

		protected override void CreateCommonRegisters()
		{
			_RegistersCommon = new BA87_CX_CommonRegisters(this, "BA87_CX_CommonRegisters");
			_RegistersCommon.ListAll(32);
		}

		protected override void CreateDumpRegisters()
		{
			_RegistersDump = new ADCDumpRegisters(this, "BA87_DumpRegisters");
			_RegistersDump.ListAll(32);
		}

		protected override void CreateConvolutionRegisters()
		{
			_RegistersConvolution = new BA_CX_ConvolutionRegisters(this, "BA87_C5_ConvolutionRegisters", 4);
			_RegistersConvolution.ListAll(32);
		}

		/// <summary>
		/// BA87 revision of LoadXilImage
		/// </summary>
		public override bool LoadXilImage(bool force)
		{
			// When the image is already current, nothing is loaded and the phase state is kept.
			bool needed = CheckLoadXilImage();
			if (!needed)
				return false;

			// put XIL in reset
			fbDownloadEnable.EnableBA87Download();

			// load XIL
			base.LoadXilImage(true);

            //  Details moved to Activate
            m_PhaseFound = false;
            // Both flags are cleared so the next Activate repeats LVDS calibration and the phase
            // search for the new image.
            LVDSCalibrated = false;
			return true;
		}
        /// <summary>
        /// The result is cached in m_PhaseFound, so later calls skip the search until a reload or
        /// failure clears it.
        /// </summary>
        private bool FindADCphase()
        {
            if (m_PhaseFound)
            {
                return true;
            }

			bool bRet = true;
			
			ADCPHASE adcPhase = new ADCPHASE(this);
			m_PhaseFound = false;
			// Both converters are switched to the frame test pattern (register 98 = 0x04) while
			// the phase search runs.
			ADCphasePrep1(0);	/* preparation for DCM_phase setting */
			ADCphasePrep1(1);	/* preparation for DCM_phase setting */

			DCM_PSHIFT dcm_Phase = adcPhase.FindTheBest();
				if (dcm_Phase == null)
			    {
				    return false;
			    }
				// The converters go back to normal sampling (register 98 = 0x00) only after a
				// phase was found.
				ADCworkPrep1(0);	/* normal sampling mode */
			    ADCworkPrep1(1);	/* normal sampling mode */

			    m_PhaseFound = bRet;
			    return bRet;
		}

        public void ADCphasePrep1(int n)  /* preparation for DCM_phase setting */
        {
            bool verbose = false;	/* for debug */

            ADS62P4X cLtc = CommonRegisters.ads62p4x[n];	//register access

            cLtc.Init();

            if (verbose)
                ADCchkReg(n);

            // Register 98 is written again below because the optional check leaves the last test
            // value in it.
            cLtc.Init();
            cLtc.WriteReg(63, 0x00);		// SBZ
            cLtc.WriteReg(64, 0x08);		// SBZ
            cLtc.WriteReg(65, 0x80);		// SBZ
            cLtc.WriteReg(80, 0x04);		// DDR DIV2
            cLtc.WriteReg(98, 0x04);	/* muti 12-bit Frame Pattern */
        }

        /// <summary>
        /// Same setup as ADCphasePrep1, except register 98 selects normal sampling instead of the
        /// test pattern.
        /// </summary>
        public void ADCworkPrep1(int n)	/* normal sampling mode */
        {
            ADS62P4X cLtc = CommonRegisters.ads62p4x[n];
            cLtc.Init();
            cLtc.WriteReg(63, 0x00);		// SBZ
            cLtc.WriteReg(64, 0x08);		// SBZ
            cLtc.WriteReg(65, 0x80);		// SBZ
            cLtc.WriteReg(80, 0x04);		// DDR DIV2
            cLtc.WriteReg(98, 0x00);	/* normal mode */
        }

        protected bool ADCchkReg(int n)
        {
            bool bRv = true;
            HWEnv.WriteLine("BA87 -- testing ADC chip #{0} internal registers: started", n);

            // Walks register 98 through 0..255 and stops at the first readback mismatch. The
            // register is left holding the last value written.
            for (int i = 0; bRv && i < 256; ++i)
            {
                int val = i;

                CommonRegisters.ads62p4x[n].WriteReg(98, (uint)val);
                int _rb = CommonRegisters.ads62p4x[n].ReadReg(98);
                if (_rb != val)
                {
                    bRv = false;
                    HWEnv.WriteLine("BA87 -**ERROR**- detected in ADC chip #{0}, while checking Test Pattern internal register", n);
                    HWEnv.WriteLine("                 received data = 0x{0:X2}, expected = 0x{1:X2}", _rb, val);
                }
            }
            if (bRv)
                HWEnv.WriteLine("BA87 -- testing ADC chip #{0} internal registers: success", n);
            else
                HWEnv.WriteLine("BA87 -- testing ADC chip #{0} internal registers: FAILED", n);
            return bRv;
        }

		public override void Activate()
		{
			if (EmulationMode)
				return;
            // A cached phase is reused only while the loaded image is still current.
            if (m_PhaseFound && !CheckLoadXilImage())
            {
                return;
            }
			int attempt = 0;
			for (attempt = 0; attempt < MaxPhaseAttempts; attempt++)
			{
				HWEnv.WriteLine(" Activating ADC attempt" + attempt);
				base.Activate();
				HWEnv.WriteLine(" XILINX chip serial number: 0x{0:X16}", CommonRegisters.dnareg.ReadSN());

				// now wait for good DCM Phase and then proceed

				// ensure modules are triggered and start sampling by writing zero to GPIO1's CNTRCTL register
				GetMainCSR().RESET.ForcedValue = 1;
				// Pulses RESET high and then low before each phase search.
				GetMainCSR().RESET.ForcedValue = 0;
                try
					{
						if (FindADCphase ())
							break;
					}
					catch (Exception e)
					{
						// Any exception counts as a failed attempt, and the loop moves on to the
						// next one instead of failing.
						m_PhaseFound = false;
						if (e is McBspException)
							HWEnv.WriteErrorLine("*** WARNING - McBspException in FindADCphase");
						else
							HWEnv.WriteErrorLine("*** WARNING - unexpected exception in FindADCphase {0}", e.ToString());
					}
					if (m_PhaseFound)
						break;

					// We need to reinit if we don't see the phase
					HWEnv.WriteErrorLine("*** WARNING - Phase not Found - repeat attempt");
					// Registers and image state are reset so the next pass repeats base.Activate
					// from scratch.
					ResetRegisters();
				    xilState = LVDSModule.ImageState.None;
                    
                
			}
			if (!m_PhaseFound)
				throw new System.ApplicationException(String.Format("Failed to find ADC phase after {0} attempts", attempt + 1));

			if (attempt != 0)
				HWEnv.ErrorLog.WriteLine("*** WARNING - DCM Phase found after {0} attempts", attempt);
			// hack to reset the phase checkers in the filter stages
			Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
			// The 0-then-1 order produces the edge that resets the phase checkers.
			Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;

			// resend delay value now that FIR is activated
			SendBitSeq(m_BitSeqLength, m_BitSeq);
		}
	}
}
