/*
 * Chooses the BA87 C7 conversion and dump microcode by board revision and loads them as code
 * resources, leaving all other behavior to BA87_CX_Module.
 */
namespace melvania.sc.HWCore
{
	public class BA87_C7_Module : BA87_CX_Module
	{
		public BA87_C7_Module(IMCBspModule m, BAVersion _ver)
			: base(m, _ver, "Module_BA87_C7")
		{//  no other logic here
		}

		/// <summary>
		/// Returns early once both images are set, so the revision switch runs only while either
		/// one is null.
		/// </summary>
		protected override void GetMicrocode()
		{
			//make sure that microcode is loaded
			if (XilConv != null && XilDump != null)
				return;

			//pick microcode by board revision
			switch (m_BoardVer)
			{
				case BAVersion.BA87_T0:
				    XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_035.xil");
				    XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
				    break;

				// Only BA87_T1 gets the v112_037 conversion image; T0 and any other revision get
				// v112_035, and all three cases load the same dump image.
				case BAVersion.BA87_T1:
				    XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_037.xil");
				    XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
				    break;

				default:
				    XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_035.xil");
				    XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
				    break;
			}
		}
	}
}
