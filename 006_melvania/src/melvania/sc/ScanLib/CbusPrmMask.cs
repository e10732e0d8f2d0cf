/*
 * Restricts a CBUS hardware parameter to a fixed low bit-width chosen at construction. The
 * constructor builds a mask with that many one bits. Conversion for hardware, reads of SValue and
 * writes to SValue all throw when a value has any bit outside the mask. An out-of-range value is
 * therefore caught on write, on read and on conversion.
 */
using System;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class CbusPrmMask : CBUSHParameter
    {
        public UInt16 m_mask;

        public CbusPrmMask(CBUSParams _id,
            CBUSFunctionalBlock _fb,
            int _offset,
            int _bits)
            : base(_id, _fb)
        {
            ParameterOffset = _offset;
            // -1 << _bits leaves zeros in the low _bits positions, and inverting turns them into
            // that many ones, so _bits = 4 gives 0x000F. The cast keeps only the low 16 bits, so
            // widths from 16 to 31 all give 0xFFFF.
            m_mask = (UInt16)~(-1 << _bits);
        }

        // Hardware depended conversion methods
        protected override int _ConvertValue()
        {
            // ~m_mask is widened to int, so any bit above the mask is refused, and so is any
            // negative value. With mask 0x000F the value 0x10 throws and 0x0F passes.
            if ((_SValue & ~m_mask) != 0)
            {
                throw new Exception(
                       string.Format("SValue={0} in {1} does not match mask {2}",
                       _SValue, FullName, m_mask
                       ));
            }
            return _SValue;
        }

        public override int SValue
        {
            get
            {
                // The stored value is checked again on read, so a value that reached the base
                // without passing this setter still throws here.
                int sv = base.SValue;
                if ((sv & ~m_mask) != 0)
                {
                    throw new Exception(
                           string.Format("SValue={0} in {1} does not match mask {2}",
                           sv, FullName, m_mask
                           ));
                }
                return sv;
            }
            set
            {
                if ((value & ~m_mask) != 0)
                {
                    throw new Exception(
                           string.Format("SValue={0} in {1} does not match mask {2}",
                           value, FullName, m_mask
                           ));
                }
                base.SValue = value;
            }
        }
    }
}
