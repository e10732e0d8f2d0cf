/*
 * Picks the FPGA microcode file for BY73 C and T2 boards and builds their register set on top of
 * BY7YModuleBase; the board version given to the constructor decides which file is named, and
 * every other version is refused.
 */
using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class BY73CModule : BY7YModuleBase
    {
        public override BY73Version MBoardVer
        {
            get
            {
                return m_BoardVer;
            }
        }

        /// <summary>
        /// ctor -- here we know specific behaviors of BY72, BY73, 
        /// </summary>
        /// <param name="_ver">board version</param>
        /// <param name="_MaintCode">board maintenance code</param>
        public BY73CModule(BY73Version _ver, int _MaintCode) 
            : base(_ver, _MaintCode)
        {
            // MBoardVer returns this field, so it selects the microcode below.
            m_BoardVer = _ver;
        }

        protected override string GetXilMicroCodeName()
        {
            // The FIFO counter flag is only ever raised here, never cleared; for example a BY73_T2
            // board with bFIFOCTR_Present yields "BY73_D_v075_006.xil" and sets
            // bFIFOCTR_Supported.
            bool fFIFOCTR = bFIFOCTR_Present;
            string _micro;
            switch (MBoardVer)
            {
                case BY73Version.BY73_C:
                    _micro = "BY73_D_v075_005.xil";
                    if (fFIFOCTR)
                        bFIFOCTR_Supported = true;
                    break;

                case BY73Version.BY73_T2:
                    _micro = "BY73_D_v075_006.xil";
                    if (fFIFOCTR)
                        bFIFOCTR_Supported = true;
                    break;

                // These versions, and any unlisted one, throw ApplicationException instead of
                // returning a name.
                case BY73Version.BY7302:
                case BY73Version.BY73_T1:
                case BY73Version.BY73_TS:
                case BY73Version.BY73_T3:
                default:
                    throw new System.ApplicationException("Incompatible BY73 Board version in BY73C");
            }

            return _micro;
        }

        protected override void CreateMCBspRegisters()
        {
			m_Registers = new MCBspRegistersBY(this, "MCBspRegisters", 4);
        }
    }
}
