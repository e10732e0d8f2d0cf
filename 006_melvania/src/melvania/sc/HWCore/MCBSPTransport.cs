/*
 * Exposes 16-bit registers through an IMCBSPHelper SPI helper. Writes truncate values to their low
 * 16 bits. Single, group and byte-swapped group writes store their result in okLast, which the ok
 * property reports, and plain reads always count as successful. RegWriteWithCheck writes a value
 * and hands back the value read back in place of its input.
 */
using System;

namespace melvania.sc.HWCore
{
    public class MCBSPTransport : IRegisterTransport
	{
        #region ITransport members
        public string name
        {
            get
            {
                return "MCBSP";
            }
        }
        public TranasportType type
        {
            get
            {
                return TranasportType.REGISTER;
            }
        }
        #endregion

        #region IRegisterTransport members
        public uint registerSize
        {
            get
            {
                return 16;
            }
        }
        public uint registerMask
        {
            get
            {
                return 0xFFFF;
            }
        }

        #endregion
        private IMCBSPHelper mcbsp;
        private bool okLast;

        public MCBSPTransport(IMCBSPHelper mcbsp) 
        {
            this.mcbsp = mcbsp;
        }

        /// <summary>
        /// A read cannot report failure here: the value is taken as returned and okLast is set to
        /// true.
        /// </summary>
        public bool RegRead(uint addr, ref uint data)
        {
            data = mcbsp.SpiRead(addr);
            okLast = true;
            return true;
        }

        public bool RegWrite(uint addr, uint data) 
        {
            // Only the low 16 bits are sent; 0x12345 is written as 0x2345.
            okLast = mcbsp.SpiWrite(addr, (ushort)data);
            return okLast;
        }

        public uint this[uint addr]
        {
            get 
            {
                // The indexer read goes straight to the helper and leaves okLast unchanged, while
                // the setter goes through RegWrite and updates it.
                return mcbsp.SpiRead(addr);
            }
            set 
            {
                this.RegWrite(addr, (ushort) value);
            }
        }

        public bool RegWriteWithCheck(uint addr, ref uint data)
        {
            // data goes in as the value to write and comes back holding the read-back value;
            // okLast is left as it was.
            ushort r = (ushort)data;
            bool ok = mcbsp.SpiWriteReadBack(addr, (ushort) data, ref r);
            data = r;
            return ok;
        }

        public bool RegWritePkt(uint addr, byte[] p, uint l)
        {
            okLast = mcbsp.SpiGroupWrite(addr, p, l);
            return okLast;
        }

        public bool  RegWritePktSwap(uint addr, byte[] p, uint l)
        {
            okLast = mcbsp.SpiGroupWriteSwap(addr, p, l);
            return okLast;
        }

        /// <summary>
        /// Reflects the last RegRead, RegWrite, RegWritePkt or RegWritePktSwap, including writes
        /// made through the indexer.
        /// </summary>
        public bool ok
        {
            get
            {
                return this.okLast;
            }
        }

        public string errorMessage
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public uint maxReg
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public uint minReg
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public bool IsAccessible(uint addr)
        {
            throw new NotSupportedException();
        }

        public bool traced
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string GetAddressName(uint addr)
        {
            throw new NotSupportedException();
        }

        public void SetAddressName(uint addr, string name)
        {
            throw new NotSupportedException();
        }
    }
}
