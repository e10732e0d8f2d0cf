/*
 * Defines the high part of an encoder count with read-only fields: CNT in bits 0 to 7, TRN in bits
 * 8 to 11 and ECNT in bits 12 to 15. As IRegisterHigh it supplies CNT as the upper byte of a
 * Register24 value.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for RegisterACNTH.
    /// </summary>
    public class RegisterACNTH : MCBspRegister, IRegisterHigh
    {
        public RegisterACNTH(MCBspRegisterSet _r, string _name, int _offset)
            :
            base(_r, _name, _offset)
        {
            CNT = new CSRFieldRO(this, "CNT", 0, 8);
            TRN = new CSRFieldRO(this, "TRN", 8, 4);
            ECNT = new CSRFieldRO(this, "ECNT", 12, 4);
        }
        #region implementation of IRegisterHigh
        public byte _High8
        {
            get
            {
                // This getter already returns CNT's hardware value, so _High8 and _High8H are
                // equal. The setter changes only the software copy.
                return (byte)CNT.HValue;
            }
            set
            {
                CNT.SValue = (uint)value;
            }
        }
        public byte _High8H
        {
            get
            {
                return _High8;
            }
        }
        #endregion
        public CSRFieldRO CNT;
        public CSRFieldRO TRN;
        public CSRFieldRO ECNT;
    }
}
