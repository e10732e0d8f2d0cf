/*
 * A functional block that is marked initialized as soon as it is built. Enabling the download
 * cycles its CBUS station, deactivating it and then activating it again with zero arguments.
 */
using melvania.lib.Gen;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Description of FBBA87Download.
	/// </summary>
	public class FBBA87Download: CBUSFunctionalBlock, IBA87Download
	{
		public FBBA87Download(CBUSStation st): base(st)
		{
			FBlockSInitialized = true;
		}
		public override string name()
		{
			return "FBBA87Download";
		}
		public override string Id
		{
			get
			{
				return "FBBA87Download";
			}
		}

		public void EnableBA87Download()
		{
			Station.Deactivate(0,0);
			Station.Activate(0, 0);
		}
	}
}
