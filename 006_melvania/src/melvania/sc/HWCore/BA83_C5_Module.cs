/*
 * Supplies the two microcode images this module variant needs, loading them from embedded
 * resources through CommunicationModuleHelper.ReadCodeResource; the public constructor fixes the
 * module name, and the protected one lets a subclass pass its own.
 */
using System.Windows.Forms;
using melvania.lib.HWEnv;
namespace melvania.sc.HWCore
{
    public class BA83_C5_Module : BA83_CX_Module
    {
        #region Constructors
        public BA83_C5_Module(IMCBspModule m, BAVersion _ver) : this(m, _ver, "Module_BA83_C5") { }
        protected BA83_C5_Module(IMCBspModule m, BAVersion _ver, string _name) : base(m, _ver, _name)
        {
        }
        #endregion Constructors

        protected override void GetMicrocode()
        {
            // Both images are read at most once; a later call finds both already set and returns
            // at once.
            if (XilConv != null && XilDump != null) return;

            XilDump = CommunicationModuleHelper.ReadCodeResource("BA83_D0_v020_013.xil");
            if (m_BoardVer == BAVersion.BA83_VV_10)
            {
                XilConv = CommunicationModuleHelper.ReadCodeResource("BA83_C5_v036_009.xil");
            }
            else
            {
                XilConv = CommunicationModuleHelper.ReadCodeResource("BA83_C5_v036_009.xil");
            }
        }
    } // 
} // melvania.sc.HWCore
