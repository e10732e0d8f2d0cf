/*
 * Collects five scan header values in a Hashtable keyed by name, storing AppVersion unchanged and
 * the four numbers as strings through InvDouble.toString with format "F2" (two decimals). Info
 * returns that same table, so callers can change its entries.
 */
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Collections;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using System.Management;

namespace melvania.sc.MelraVex
{
    public class ScanHeaderInfo
    {
        Hashtable m_ht = new Hashtable();

        public ScanHeaderInfo(string AppVersion, double HDens, double VDens,
		    double LeftAngle, double RightAngle)
        {
            m_ht.Add("AppVersion", AppVersion);
            m_ht.Add("HDens", InvDouble.toString(HDens, "F2"));
            m_ht.Add("VDens", InvDouble.toString(VDens, "F2"));
            m_ht.Add("LeftAngle", InvDouble.toString(LeftAngle, "F2"));
            m_ht.Add("RightAngle", InvDouble.toString(RightAngle, "F2"));
        }

        public Hashtable Info
        {
            get
            {
                return m_ht;
            }
        }

    }


}
