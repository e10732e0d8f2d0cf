using System;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// ISTEP register contains:
	/// 1) initial step counter value
	/// 2) Hall-commutated motor sample.
	/// </summary>
	public class RegisterHESTEP : MCBspRegister
	{
		public CSRFieldRW ISTEP;
		public CSRFieldWO HALL;
		public CSRFieldRO HALL_R;
		public CSRFieldRW FORCE;

		public enum HallPhase
		{
			Phase0 = 3,
			Phase1 = 1,
			Phase2 = 5,
			Phase3 = 4,
			Phase4 = 6,
			Phase5 = 2
		}
		public RegisterHESTEP(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			ISTEP = new CSRFieldRW(this, "ISTEP", 0, 12);
			ISTEP.SValue = 0;
			HALL = new CSRFieldWO(this, "HALL", 12, 3);
			// HALL starts at 3, the value of HallPhase.Phase0.
			HALL.SValue = 3;
			HALL_R = new CSRFieldRO(this, "HALL_R", 12, 3);
			FORCE = new CSRFieldRW(this, "FORCE", 15, 1);
			FORCE.SValue = 1;
			
		}

		/// <summary>
		/// Calculate the value of register ISTEP.
		/// ISTEP should be updated every time shaft counter and SSEL setting is changed
		/// 
		/// HESTEP = 2^l / N
		/// N - encoder resolution / 36.
		/// </summary>
		public bool CalculateISTEP(UInt32 _enc, UInt16 _SSEL, out UInt16 _ISTEP)
		{
			// Indexed by SSEL, so _SSEL must be 0 to 3 or the lookup throws. For example, an
			// encoder of 36000 with SSEL 1 gives N = 1000 and ISTEP = 2097152 / 1000, which rounds
			// to 2097.
			int[] l = new int[] {1 << 24, 1 << 21, 1 << 20, 1 << 17};
			double N = _enc / 36.0; //	Actual resolution / 36

			// A zero _enc makes N zero, and the cast of the infinite quotient gives an undefined
			// result. Results above 65535 are truncated.
			_ISTEP = (UInt16)(System.Math.Round(l[_SSEL] / N));
			return true;
		}
	}
}
