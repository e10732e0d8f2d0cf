/*
 * Maps a 16-bit register and gives its low byte to the IRegisterHigh byte pair. _High8 sets
 * write-only ROT, and _High8H reads the hardware value of MROT.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// AROTH register provides information and control for angle encoder.
    /// </summary>
    public class RegisterAROTH : MCBspRegister, IRegisterHigh
    {
        public CSRFieldWO ROT;
        public CSRFieldRO MROT;
        public CSRBit CLR; 
        public CSRBit IDXH; 
        public CSRBitWO IDXP; 
        public CSRBitRO IDXT;
        public CSRBit IDXG;
        public CSRFieldRW Coeff;
        public CSRBit ABpol;
        public CSRBit Zpol;

        public RegisterAROTH(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
        {
            // ROT and MROT overlap in bits 0..7, Coeff takes bits 8..9, IDXP and IDXT share bit 10
            // as its write and read halves, and IDXG, ABpol, Zpol, CLR and IDXH hold bits 11 to
            // 15.
            ROT = new CSRFieldWO(this, "ROT", 0, 8);
            MROT = new CSRFieldRO(this, "MROT", 0, 8);
            CLR = new CSRBit(this, "CLR", 14);
            IDXH = new CSRBit(this, "IDXH", 15);
            ROT.SValue = 0;
            CLR.SValue = 0;
            IDXH.SValue = 0;
            IDXP = new CSRBitWO(this, "IDXP", 10);
            IDXG = new CSRBit(this, "IDXG", 11);
            IDXT = new CSRBitRO(this, "IDXT", 10);
            IDXP.SValue = 0;
            IDXG.SValue = 0;
            Coeff = new CSRFieldRW(this, "Coeff", 8, 2);
            ABpol = new CSRBit(this, "ABpol", 12);
            Zpol = new CSRBit(this, "Zpol", 13);
            Coeff.SValue = 0;
            ABpol.SValue = 0;
            Zpol.SValue = 0;
        }

        public byte _High8
        {
            get
            {
                // The getter casts the staged ROT value, not a hardware value, so it returns what
                // was last set rather than what the device holds.
                return (byte)ROT.SValue;
            }
            set
            {
                ROT.SValue = value;
            }
        }

        public byte _High8H
        {
            get
            {
                return (byte)MROT.HValue;
            }
        }
    }
}
