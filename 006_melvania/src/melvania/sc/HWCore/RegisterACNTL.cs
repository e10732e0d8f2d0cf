/*
 * Defines the low 16 bits of an encoder count as a single read-only field, CNT. Both _Low16 and
 * _Low16H return CNT's hardware value, and assigning _Low16 changes only its software copy.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for RegisterACNTL.
    /// </summary>
    public class RegisterACNTL : MCBspRegister, IRegisterLow
    {
        public RegisterACNTL(MCBspRegisterSet _r, string _name, int _offset)
            :
            base(_r, _name, _offset)
        {
            CNT = new CSRFieldRO(this, "CNT", 0, 16);
        }

        #region implementation of IRegisterLow
        public ushort _Low16
        {
            get
            {
                return (ushort)CNT.HValue;
            }
            set
            {
                CNT.SValue = (uint)value;
            }
        }
        public ushort _Low16H
        {
            get
            {
                return _Low16;
            }
        }
        #endregion
        public CSRFieldRO CNT;
    }
}
