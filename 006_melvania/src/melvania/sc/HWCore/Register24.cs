/*
 * Combines a 16-bit low register and an 8-bit high register into one 24-bit value. Value24 reads
 * and writes the software-facing halves, HValue24 reads the hardware-facing ones, and Sync syncs
 * the low half before the high half.
 */
namespace melvania.sc.HWCore
{
    public class Register24
    {
        public Register24(
            string _name, 
            IRegisterHigh _h, 
            IRegisterLow _l
        )
        {
            m_name = _name;
            m_high = _h;
            m_low = _l;
        }

        public uint Value24
        {
            get
            {
                // For example, low 0x3456 and high 0x12 give 0x123456.
                uint low = m_low._Low16;
                uint high = m_high._High8;
                return (low | (high << 16));
            }
            set
            {
                m_low._Low16 = (ushort)(value & 0xffff);
                // Bits above 23 of the assigned value are dropped.
                m_high._High8 = (byte)((value & 0xff0000)>>16);
            }

        }
        /// <summary>
        /// Extracts 24-bit value from HW registers
        /// </summary>
        public uint HValue24
        {
            get
            {
                uint low = m_low._Low16H;
                uint high = m_high._High8H;
                uint full = (high << 16);
                full |= low;
                return full;
            }
        }

        /// <summary>
        /// Both halves must be MCBspRegister instances, because otherwise the casts throw
        /// InvalidCastException.
        /// </summary>
        public void Sync()
        {
            ((MCBspRegister)m_low).Sync();
            ((MCBspRegister)m_high).Sync();
        }
        #region protected
        protected IRegisterHigh m_high;
        protected IRegisterLow m_low;
        protected string m_name;
        #endregion
        public string Name { get { return m_name; } }

    }
}
