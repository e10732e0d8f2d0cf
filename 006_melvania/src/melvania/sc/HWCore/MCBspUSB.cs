using System;
using melvania.lib;
using melvania.lib.HWEnv;
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Routes FPGA register access over USB control transfers. Addresses below 0x20 use the XIL
    /// path (request 0x22) and all others use the SPI path (request 0x24).
    /// </summary>
    public class MCBspUSB : IMCBSPHelper
    {

        private const UInt32 MaxPacketLength = 512U;

        internal EmbUSB m_Emb;
		private bool _EmulationMode;
		private int m_err_cnt = 0;

		public MCBspUSB(IEMB _emb)
		{
			// Any IEMB that is not an EmbUSB throws InvalidCastException here.
			m_Emb = (EmbUSB)_emb;
			_EmulationMode = HWDebugging.EmulationMode;
		}

        /// <summary>
        /// Write to an fpga register using SPI, don't check result
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="data"></param>
        public void SpiWriteNoCheck(UInt32 addr, UInt16 data)
        {
			if (m_Emb.EmulationMode)
				return;
            // The 0x20 split must match the one in SpiWrite and SpiRead.
            if (addr < 0x20)
			{
				// Write to XIL, SPI register without RT/BVERSION
				WriteXILRegister(addr, data);
            }
			else
			{
				// Write to SPI register with RT/BVERSION
				WriteSPIRegister(addr, data);
			}
			if (HWDebugging.Trace.SPItrace) {
				HWEnv.WriteLine("MCBsp write to addr=0x{0:X} value=0x{1:X}", addr, data);
			}
        }

        public bool SpiWrite(UInt32 addr, UInt16 data)
        {
			if (m_Emb.EmulationMode) return true;

            bool fExecuted;

			// Write to the FPGA register, use the address to determine
			// which specific pipe unit is used.
			if (addr < 0x20)
			{
				// Write to XIL, SPI register without RT/BVERSION
				fExecuted = WriteXILRegister(addr, data);
			}
			else
			{
				// Write to SPI register with RT/BVERSION
				fExecuted = WriteSPIRegister(addr, data);
			}
			if (!fExecuted)
			{
				HWEnv.WriteLine("SpiWrite(0x{0:X} -- *FAILED*", addr);
			} else if (HWDebugging.Trace.SPItrace) {
				HWEnv.WriteLine("MCBsp write to addr=0x{0:X} value=0x{1:X}", addr, data);
			}

			return fExecuted;
        }


        public UInt16 SpiRead(UInt32 addr)
        {
			if (m_Emb.EmulationMode)
				return 0;

            int _sResult = 0;
			// Read the FPGA register, use the address to determine
			// which specific pipe unit is used.
			if (addr < 0x20)
			{
				_sResult = ReadXilRegister(addr);
            }
			else
			{
				// Read register with RT/BVERSION
				_sResult = ReadSPIRegister(addr);
			}
			// A failed read (-1) is returned as 0xFFFF. Only the first 10 failures per instance
			// are logged.
			if (_sResult < 0)
			{
				if (m_err_cnt < 10)
				{
					m_err_cnt++;
					melvania.lib.HWEnv.HWEnv.WriteLine("SpiRead(0x{0:X} -- *FAILED*", addr);
				}
			}

			else if (melvania.lib.HWEnv.HWDebugging.Trace.SPItrace)
			{
				HWEnv.WriteLine("MCBsp read from addr={0:X} result={1:X}", addr, _sResult);
			}
			return (UInt16)_sResult;
		}

        public bool SpiWriteReadBack(UInt32 addr, UInt16 data, ref UInt16 _readback)
        {
			if (m_Emb.EmulationMode) return true;

			bool fRetVal = true;
			fRetVal = SpiWrite(addr, data);
			// _EmulationMode is captured at construction. _readback changes only in emulation or
			// when CheckSPIOP is set, and otherwise keeps its incoming value.
			if (_EmulationMode) {
				_readback = data;
				fRetVal = true;
			} else if (melvania.lib.HWEnv.HWDebugging.Trace.CheckSPIOP) {
				_readback = SpiRead(addr);
			}

			return fRetVal;
        }

        /// <summary>
        /// This routine performs any data channel group write operations to the FPGA.  These can
        /// be block fills or vector/ram writes.  The data must fit into a single packet.
        /// </summary>
        /// <param name="addr">32bit addr</param>
        /// <param name="p">pointer to byte data</param>
        /// <param name="l">length of data</param>
        /// <returns>bool returns success</returns>
        protected bool SpiGroupWrite0(UInt32 addr, byte[] p, UInt32 l) 
        {
			if (m_Emb.EmulationMode) return true;

            UInt32 trigger;

			// A payload must fit in one 512-byte packet. Longer ones are rejected without sending
			// anything.
			if (l > MaxPacketLength) return false;
            //  SPI Group Write operations that go through the data flow unit
            trigger = 0x53500000U | ((addr | 0x100U) & 0xffffU);
            // The trigger must be written before the control transfer that carries the payload.
            m_Emb[EMB.FLASHADDR] = trigger;

			bool fRetVal = true;
            //  no writeback verification
            fRetVal = m_Emb.USBAsync.USB.ControlWrite(0x20, 0x0000, 0x0000, l, p);

			return fRetVal;
		}

    	/// <summary>
        /// This routine performs any data channel group write operations to the USB, 
        /// it packages into 512 byte packets.  This routine is most often used for block fills, 
        /// vector/ram writes.
        /// </summary>
        /// <param name="addr">32bit addr</param>
        /// <param name="p">pointer to byte data</param>
        /// <param name="l">length of data</param>
        /// <returns>bool returns success</returns>
        public bool SpiGroupWrite(UInt32 addr, byte[] p, UInt32 l)
        {
			if (m_Emb.EmulationMode) return true;

			byte[] _sp = new byte[MaxPacketLength];
			UInt32 _il = 0;
			bool fRetVal = true;

			_il = 0;
            // Splits the data into 512-byte chunks, all sent to the same addr. For example, l =
            // 1300 sends 512, 512 and 276 bytes. Sending stops at the first failed chunk, and l =
            // 0 sends nothing and returns true.
            while (fRetVal && _il < l)
            {
				UInt32 _packetlength = (UInt32)Math.Min(_sp.Length, l - _il);

				// clear data if less than packet length is used
				if (_packetlength < _sp.Length)
					Array.Clear(_sp, 0, _sp.Length);

				Buffer.BlockCopy(p, (Int32)_il, _sp, 0, (Int32)_packetlength);
				fRetVal = fRetVal && SpiGroupWrite0(addr, _sp, _packetlength);

				_il += _packetlength;
			}

			return fRetVal;
        }
        
        /// <summary>
        /// Swaps the bytes of each 16-bit word (padding to an even length) and then
        /// writes the data like SpiGroupWrite.
        /// </summary>
        /// <param name="addr">32bit addr</param>
        /// <param name="p">pointer to byte data</param>
        /// <param name="l">length of data</param>
        /// <returns>bool returns success</returns>
        public bool SpiGroupWriteSwap(UInt32 addr, byte[] p, UInt32 l)
        {
			if (m_Emb.EmulationMode) return true;

            // The length is rounded up to even. For example, l = 5 gives 6.
            UInt32 _swaplen = (UInt32)(((l + 1) & ~1UL));
            byte[] _swapdata = new byte[_swaplen];
            
            // Byte i moves to i^1, so pairs 0/1 and 2/3 swap. With an odd l, byte 4 lands at 5 and
            // slot 4 stays zero.
            for (int i = 0; i < l; i++)
                _swapdata[i^1] = p[i];

            return SpiGroupWrite(addr, _swapdata, _swaplen);
        }

		/// <summary>
		/// Send SPI to the XIL over USB
		/// </summary>
		/// <param name="addr">32bit addr</param>
		/// <param name="data">32bit data</param>
        protected bool WriteXILRegister(UInt32 addr, UInt32 data)
        {
			if (m_Emb.EmulationMode) return true;

            //  Operations to XIL register space are in little endian (per bits being transferred)
            byte[] _sd = new byte[2];

            // The low byte goes first, then the high byte.
            _sd[0] = (byte)(data & 0xffUL);
            _sd[1] = (byte)((data >> 8) & 0xffUL);

            bool fExecuted = m_Emb.USBAsync.USB.ControlWrite(0x22, 0x0000, (Int32)addr, 2, _sd);

            return (fExecuted);
        }

 
		/// <summary>
		/// Send SPI to the XIL over USB
		/// </summary>
		/// <param name="addr">32bit addr</param>
		/// <param name="data">32bit data</param>
		protected bool WriteSPIRegister(UInt32 addr, UInt32 data)
        {
            byte[] _sd = new byte[4];
            
            // The data travels in wValue and the 4-byte reply is discarded. Only the low address
            // byte is kept, with 0x100 added, so 0x134 and 0x234 both give index 0x134.
            bool fExecuted = m_Emb.USBAsync.USB.ControlRead(0x24, (Int32)data & 0xFFFF, (Int32)addr&0xff|0x100, 4, _sd);
            return (fExecuted);
        }

        /// <summary>
        /// Read from the XIL vai the USB
        /// </summary>
        /// <param name="addr">32bit addr</param>
        /// <returns>32bit data result</returns>
        protected int ReadXilRegister(UInt32 addr)
		{
			if (m_Emb.EmulationMode) return 0;

            //  Operations to XIL register space are in little endian (per bits being transferred)
            byte[] _sd = new byte[2];

            // The reply is little endian: bytes 0x34, 0x12 give 0x1234. Results are 0..0xFFFF, or
            // -1 on failure.
            bool fExecuted = m_Emb.USBAsync.USB.ControlRead(0x22, 0x0000, (Int32)addr, 2, _sd);
            
            UInt32 __msd = _sd[0];
            __msd &= 0x000000ff;

            UInt32 __lsd = _sd[1];
            __lsd &= 0x000000ff;
 
            int _sr = (Int32)(ushort)((ushort)__msd | (__lsd << 8));

            if (fExecuted)
			{
				return _sr;
			}
			else
			{
				return -1;
			}
		}

		protected int ReadSPIRegister(UInt32 addr)
		{
			if (m_Emb.EmulationMode) return 0;

			byte[] _sd = new byte[4];
			
			// Unlike WriteSPIRegister, the index here is only the low address byte, without 0x100.
			bool fExecuted = m_Emb.USBAsync.USB.ControlRead(0x24, 0x0000, (Int32)addr & 0xFF, 4, _sd);

			UInt32 __msd = _sd[0];
			__msd &= 0x000000ff;

			UInt32 __lsd = _sd[1];
			__lsd &= 0x000000ff;

			int _sr = (Int32)(ushort)((ushort)__msd | (__lsd << 8));
			if (fExecuted)
			{
				return _sr;
			}
			else
			{
				return -1;
			}
		}

        public void DumpReg()
        {
            if (melvania.lib.HWEnv.HWDebugging.Trace.DumpSPIRegisters)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("Begin Contents of Hardware Registers");
                melvania.lib.HWEnv.HWEnv.WriteLine("addr, data");
                // Addresses 0x00-0x1F are read through the XIL path and 0x20-0x3F through the SPI
                // path.
                for (UInt32 _ia = 0; _ia < 0x40; _ia++)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("0x{0:X}, 0x{1:X}", _ia, SpiRead(_ia));
                }
                melvania.lib.HWEnv.HWEnv.WriteLine("End Contents of Hardware Registers");
            }
        }

        public IEMB Emb
        {
            get { return m_Emb; }
            set { m_Emb = (EmbUSB)value; }
        }
    }
}
