/*
 * A laser block that drives no hardware. On and Off only record a status and always report
 * success, IsOn and IsOff read that status back, and PrepareForScan asks for no wait.
 */
using melvania.lib.Gen;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Description of FBLaser_1.
	/// </summary>
	public class FBLaser_1: FBLaser
	{
		/// <summary>
		/// Starts as unknown, so both IsOn and IsOff are false until On or Off is first called.
		/// </summary>
		private LaserStatus m_nLaserStatus = LaserStatus.XBUnknown;
		
		public FBLaser_1(CBUSStation stn) : base(stn) {}

        public override TimeStamp PrepareForScan()
        {
            return TimeStamp.Zero;
        }

		public override bool On()
		{
			m_nLaserStatus = LaserStatus.XBOn;
			return true;
		}
		public override bool Off()
		{
			m_nLaserStatus = LaserStatus.XBOff;
			return true;
		}

        public override bool IsOn
        {
            get { return m_nLaserStatus == LaserStatus.XBOn; }
        }

        public override bool IsOff
        {
            get { return m_nLaserStatus == LaserStatus.XBOff; }
        }
	}
}
