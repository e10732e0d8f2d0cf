/*
 * Declares three 16-bit register views: a write-only XMT data word, a register whose write-only
 * CLR and read-only CSM cover the same bits 0..15, and a read/write COEFF field staged to 0.
 */
namespace melvania.sc.HWCore
{
	#region AMAP
	/// <summary>
	/// Amap data pair
	/// </summary>
    public class RegisterAMAPdata : MCBspRegister
    {
		public CSRFieldWO XMT;

        public RegisterAMAPdata(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			XMT = new CSRFieldWO(this, "XMT", 0, 16);
		}
	}

	/// <summary>
	/// CSM register
	/// </summary>
    public class RegisterAMAPcsm : MCBspRegister
    {
		public CSRFieldWO CLR;
		public CSRFieldRO CSM;

        public RegisterAMAPcsm(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			// CLR and CSM overlap completely, so a value goes out through CLR while a read comes
			// back through CSM.
			CLR = new CSRFieldWO(this, "CLR", 0, 16);
			CSM = new CSRFieldRO(this, "CSM", 0, 16);
		}
	}

	/// <summary>
	/// Invariation coefficient to distribute load to fpga fabric
	/// </summary>
    public class RegisterAMAPinv : MCBspRegister
    {
		public CSRField COEFF;

        public RegisterAMAPinv(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
		{
			COEFF = new CSRField(this, "COEFF", 0, 16);
			COEFF.SValue = 0;
		}
	}
	#endregion
}
