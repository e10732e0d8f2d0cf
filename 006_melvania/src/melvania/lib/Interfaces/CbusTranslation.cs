/*
 * Maps CBUS_A values to and from their enum names and integer values, searching only the fixed All
 * list. The name lookup compares each entry's ToString text and the integer lookup compares casts,
 * so values missing from All are never matched; failed lookups throw ApplicationException.
 */
using System;

namespace melvania.lib.Interfaces
{
	public class CbusTranslation
	{
		/// <summary>
		/// Search list for NameToAdr and IntToAdr; a value left out here cannot be looked up.
		/// </summary>
		public static CBUS_A[] All = new CBUS_A[] { 
		CBUS_A.ADC,
		CBUS_A.S3DB0,
		CBUS_A.S3DB1,
		CBUS_A.S3DE,
		CBUS_A.S3DP,
		CBUS_A.S3DI,
		CBUS_A.S3DN,
		CBUS_A.S3DL0,
		CBUS_A.S3DL1,
		CBUS_A.TST0,
		CBUS_A.TST1,
		CBUS_A.S3DC,
		CBUS_A.S3DO0,
		CBUS_A.S3DO1,
		CBUS_A.S3DC1,
		CBUS_A.S3DQ0,
		CBUS_A.S3DQ,
		CBUS_A.PWR,
		CBUS_A.LSFTY,
		CBUS_A.S3DW,
		CBUS_A.S3DL2,
		CBUS_A.S3DL3,
		CBUS_A.S3DC2,
		CBUS_A.TILT
	};
		public static string AdrToName (CBUS_A a) {
			return a.ToString();
			}
		public static CBUS_A NameToAdr (string nm) {
			// Comparison is exact and case-sensitive, and the first match in All wins.
			foreach(CBUS_A a in All) 
				if (nm == AdrToName(a)) return a;
			throw new ApplicationException (string.Format("Unknown CBUS name: {0}", nm));
} 
		public static CBUS_A IntToAdr (int nm) {
			foreach(CBUS_A a in All) 
				if (nm == (int) a) return a;
			throw new ApplicationException (string.Format("Unknown CBUS name: {0}", nm));
		} 
	}//class CbusTranslation
}//namespace
