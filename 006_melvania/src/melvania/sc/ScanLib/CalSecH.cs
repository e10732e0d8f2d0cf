/*
 * Static predicates that test flags on a CalibrSect value. Before and After also return true when
 * ALL is set, so a value carrying only ALL passes both.
 */
using System.Windows.Forms;
using melvania.lib;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
	public class CalSecH {

		public static bool Once(CalibrSect cse)
		{
			return ! ((cse & CalibrSect.ONCE) == 0);
		}
		public static bool Before(CalibrSect cse)
		{
			return ! ((cse & (CalibrSect.BEFORE | CalibrSect.ALL)) == 0);
		}
		public static bool After(CalibrSect cse)
		{
			return !((cse & (CalibrSect.AFTER | CalibrSect.ALL)) == 0);
		}
		public static bool All(CalibrSect cse)
		{
			return !((cse & CalibrSect.ALL) == 0);
		}
		public static bool LaserShutter(CalibrSect cse)
		{
			return ! ((cse & CalibrSect.LASERSHUTTER) == 0);
		}

		
	}

}
