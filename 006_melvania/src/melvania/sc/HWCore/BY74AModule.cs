using System;

using melvania.lib.HWEnv;


namespace melvania.sc.HWCore
{
    /// <summary>
    /// 	BY74 Board emulation;
	/// 
	/// BY74 FPGA:
	/// - eight bulk channels
	/// - two transmit channels T0 and T1, 16 bits each
	/// - lost frame counter
	/// - outputs InTx, PPSTx mixtures selectable for each transmit channel
    /// </summary>
    public class BY74AModule : BY7YModuleBase
    {
        #region constructor

		public BY74AModule(BY73Version _ver, int _MaintCode) 
            : base(_ver, _MaintCode) 
        {
            // Only BY74_A and BY74_B are accepted. GetXilMicroCodeName maps exactly these two.
            if (_ver != BY73Version.BY74_A &&  _ver != BY73Version.BY74_B)
                throw new System.ApplicationException("Wrong BY73Version in BY74AModule");

        }

        /// <summary>
        /// BY74 registers: backward compatible, header section only
        /// </summary>
        protected override void CreateMCBspRegisters()
        {
            // The fixed value 5 is passed here, not the constructor's _MaintCode.
            m_Registers = new MCBspRegistersBY(this, "MCBspRegisters", 5); // Correct MAINT CODE
            
            //emulation of old Hall interface for The scanner GUI
	        //Emulation extension for BY73 registers
            // These registers should disappear in the future - all future users be loaded with real FPGA registers
            m_Registers.CreateHallEmulationRegisters();
        }
        #endregion

        protected override string GetXilMicroCodeName()
        {

            string microCodeName;
            BY73Version version = MBoardVer;
            switch (version)
            {
                case BY73Version.BY74_A: microCodeName = "BY74_D_v077_008.xil"; break;
                case BY73Version.BY74_B: microCodeName = "BY74_D_v083_007.xil"; break;
                default:
                    throw new ApplicationException("Incompatible BY7X Board version in BY74A");
            }
            
            // Outside emulation, FIFOCTR must already be present. Picking the file also marks it
            // supported as a side effect.
            if (!HWDebugging.EmulationMode && !bFIFOCTR_Present)
                throw new ApplicationException("Internal software problem: missing FIFOCTR support");
            bFIFOCTR_Supported = true;

            return microCodeName;
        }
    }
} // namespace
