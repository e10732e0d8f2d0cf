/*
 * Defines the low 16 bits of an encoder rotation as two views of bits 0 to 15: ROT, which is
 * write-only, and MROT, which is read-only. _Low16 gives ROT's software value, while _Low16H gives
 * MROT as read from hardware, so Register24.Value24 and HValue24 can differ here.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for RegisterAROTL.
    /// </summary>
    public class RegisterAROTL : MCBspRegister, IRegisterLow
    {
        public RegisterAROTL(MCBspRegisterSet _r, string _name, int _offset)
            :
            base(_r, _name, _offset)
        {
            ROT = new CSRFieldWO(this, "ROT", 0, 16);
            MROT = new CSRFieldRO(this, "MROT", 0, 16);
        }

        #region implementation of IRegisterLow
        public ushort _Low16
        {
            get
            {
                return (ushort)ROT.SValue;
            }
            set
            {
                ROT.SValue = (uint)value;
            }
        }
        public ushort _Low16H
        {
            get
            {
                return (ushort)MROT.HValue;
            }
        }
        #endregion
        public CSRFieldWO ROT;
        public CSRFieldRO MROT;
    }
}
