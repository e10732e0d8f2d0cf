/*
 * Supplies the BA83 C4 board's conversion and dump microcode images, loading them from code
 * resources the first time the shared BA83_CX logic asks for them.
 */
using melvania.lib.HWEnv;
using melvania.lib;

namespace melvania.sc.HWCore
{
	public class BA83_C4_Module : BA83_CX_Module
	{
		public BA83_C4_Module(IMCBspModule m, BAVersion _ver)
            : this (m, _ver, "Module_BA83_C4")
        {

		}

        protected BA83_C4_Module(IMCBspModule m, BAVersion _ver, string _name) 
            : base(m, _ver, _name)
        { }

		/// <summary>
		/// Both images are read again if either one is still null.
		/// </summary>
		protected override void GetMicrocode()
		{
			//make sure that microcode is loaded
			if (XilConv != null && XilDump != null)
				return;
			XilConv = CommunicationModuleHelper.ReadCodeResource("BA83_C4B_v035_009.xil");
            XilDump = CommunicationModuleHelper.ReadCodeResource("BA83_D0_v020_013.xil");
		}
	}
}
