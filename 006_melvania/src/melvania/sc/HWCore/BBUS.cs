/*
 * Implements the IMCBSPHelper register access over a serial bus that is driven through two module
 * registers: BBUSA for address, direction, command and status, and BBUSD for data. A single-word
 * access checks that BUSY is clear and programs BBUSA. It syncs BBUSA and then writes XMT, which
 * starts the transfer, and afterwards polls the status up to maxRetry times and reads RCV. The
 * flags ready, tout and pe are shared between helpers and refreshed only by UpdateStatus. Failure
 * paths store text in errorMessage, and m_ok keeps the outcome of the last SpiRead or SpiWrite
 * call.
 */
using System;


using melvania.lib.HWEnv;


namespace melvania.sc.HWCore
{
	///////////////////////////////////////////////////////////////////////
	///OLD support for bogus BY73-BD FPGA implementation over one-serial-bit bus

    /// <summary>
    /// SPI-style Peripheral registers access
	/// Error handler
	/// 
	/// see FPGA documentation for protocol, bit rate, maximum bit rate etc.
	/// 
	/// U9
	/// UM32L protocol  (BBUS based), has incompatible protocol
    /// </summary>
    public class BBUS : IMCBSPHelper
    {
        #region Constants
        /// <summary>
        /// IsAccessible accepts the inclusive range 32..64, so 31 gives false and 64 gives true.
        /// </summary>
        const uint MAXREG =  64;
        const uint MINREG =  32;
        const uint BITS   =  16;   // bits per word
        const uint MASK   = 0xFFFF;
        #endregion

        private bool m_ok = true;
        public bool ok { get { return m_ok ;}}
        /// <summary>
        /// While ok is true the getter returns an empty string, so a message stored during a failed
        /// call is hidden after the next successful one but stays in m_ErrorMessage.
        /// </summary>
        public string errorMessage {
            get {
                if (ok) return "";
                else return m_ErrorMessage;
            }
            set { 
                 m_ErrorMessage = value;
                 if (HWDebugging.Trace.BBUStrace)
                    HWEnv.WriteLine("BBUS error: {0}", m_ErrorMessage);
            }
        }
 
        private string m_ErrorMessage = "";
        		
        
        #region Accessors & registers
        IMCBspModule m_BY;
        MCBspRegistersBase m_Registers;
                
        public uint maxReg {get { return MAXREG; }}
        public uint minReg {get { return MINREG; }}
        public bool IsAccessible(uint addr) { return addr >=  minReg && addr <= maxReg; }

        public uint registerSize { get { return BITS; } }
        public uint registerMask { get { return MASK; } }
        public uint this[uint addr] {get { uint l=new uint(); return l;} set { throw new NotSupportedException();}}
        public bool traced { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string GetAddressName(uint addr) { throw new NotSupportedException(); }
        public void SetAddressName(uint addr, string name) { throw new NotSupportedException(); }
        #endregion

        #region Constructor
        public BBUS(IMCBspModule BY)
        {
            m_BY = BY;
            // All later accesses go through the register set that the module returned at
            // construction.
            m_Registers = m_BY.Registers;
        }
        #endregion constructor

        #region Private Routines

        /// <summary>
        /// Snapshot of the status from the last UpdateStatus. BBUSwriteReg and BBUSreadReg test
        /// these fields after their polling loop without reading the status again.
        /// </summary>
        bool ready;
        bool tout;
        bool pe;
        /// <summary>
        /// Bounds the number of status polls. The loop has no sleep, so the actual wait depends
        /// only on how long a register read takes.
        /// </summary>
        private int maxRetry = 100;
        private bool BBUSrdy() {
            UpdateStatus();
            return ready;
        }
        private void UpdateStatus()
        {
            ready = (m_Registers.BBUSA.BUSY.HValue == 0);
            tout = (m_Registers.BBUSA.TOUT.PValue == 1);
            pe = (m_Registers.BBUSA.PE.PValue == 1);
            // The text lists whichever flags are set. Both flags give "(parity timeout)", while
            // parity alone gives "(parity )".
            if (pe || tout)
            {
                string e = "(" + (pe ? "parity " : "")
         	        	  + (tout ? "timeout" : "")
         	        	  + ")";
        		errorMessage = e;
            }
        }
        private bool BBUSerr() { 
           UpdateStatus();
           return pe || tout;
        }
                   
        private bool BBUSwrite(uint a, uint d)
        {
            // A transfer may only start when the bus reports idle, and otherwise nothing is
            // written to BBUSA.
            if (!BBUSrdy()) 
            { 
                errorMessage="BBUSwrite --*ERROR*-- communication channel not ready before operation";
                return false; 
            }
            
            m_Registers.BBUSA.REGNUM_W.SValue = a;		// address
            m_Registers.BBUSA.RWflag_W.SValue = 1;		// 1=write
            m_Registers.BBUSA.CMD_W.SValue = 1;		// start command
            // BBUSA has to be synced before XMT is written, because the XMT write itself launches
            // the transfer with whatever address and direction the hardware holds.
            m_Registers.BBUSA.Sync();

            // Only the low 16 bits of d are sent.
            m_Registers.BBUSD.XMT.ForcedValue = (ushort)d;	// data, starts transmission !!! 
            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS write to addr={0:X} result={1:X}", a, d);
            
            return true;
        }
 
        private bool BBUSread(uint a)
        {
            if (!BBUSrdy())
            { 
                errorMessage="BBUSread --*ERROR*-- communication channel not ready before operation"; 
                return false; 
            }
            
            m_Registers.BBUSA.REGNUM_W.SValue = a;
            m_Registers.BBUSA.RWflag_W.SValue = 0;		// 0=read
            m_Registers.BBUSA.CMD_W.SValue = 1;
            m_Registers.BBUSA.Sync();
            
            // A read also needs a write to XMT to start, and the data word 0 is only a trigger.
            m_Registers.BBUSD.XMT.ForcedValue = (ushort)0x0000;		// no data, but starts transmission !!!

            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS read from addr=0x{0:X} ", a);

            return true;
        }

        /// <summary>
        /// When updateStatus is false, the flags left by the caller's polling loop are used. The
        /// response returns 0 if not ready, and also when BBUSerr, which re-reads the status after
        /// RCV, reports parity or timeout, so 0 is also the value of a failed response.
        /// </summary>
        private uint BBUSrsp(bool updateStatus)
        {
           if (updateStatus)
                UpdateStatus();
            if (!ready) 
            {
                errorMessage="BBUSrsp --*ERROR*-- communication channel not ready before operation";
                return 0;
            }
            
            uint r=m_Registers.BBUSD.RCV.HValue;

            if (BBUSerr()) 
            {
                errorMessage="BBUSrsp --*ERROR*-- communication error"; 
                r = 0x0000; 
            }
            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS response 0x{0:X} ", r);

            return r;
        }

        private bool BBUSwriteReg(uint addr, uint data)
        {
            bool ok = BBUSwrite(addr, data);
            if (!ok)
                return ok;
            // Busy-waits for at most maxRetry polls and stops early once ready. After the loop the
            // flags reflect the last poll.
            for (int t = maxRetry; t > 0 && !BBUSrdy(); t--) ;

            if (ready && !pe && !tout) 
            {
                uint bbr = BBUSrsp(false);
                // The response that follows a write is compared with the data written, so writing
                // 0x1234 and getting back 0x1230 fails with "readback data mismatch".
                if (bbr != data)
                {
                    ok = false;
                    errorMessage="readback data mismatch";
                }
            }
            else
            {
                ok = false;
                errorMessage="communication error";
            }
            return ok;
        }
        
        /// <summary>
        /// If the request cannot be started, the method returns before assigning data, so the
        /// caller's value is kept. After a communication error, data is set to 0.
        /// </summary>
        public bool BBUSreadReg(uint addr, ref uint data)
        {
            uint response = 0;
            // send read request with dummy address 
            bool ok = BBUSread(addr);
            if (!ok)
                return false;
            // wait while waiting response
            for (int t = maxRetry; t > 0 && !BBUSrdy(); t--) ;

            if (ready && !pe && !tout)
                response = BBUSrsp(false);
            else
            {
                ok = false;
                errorMessage = "communication error";
            }
            data = response;
            return ok;
        }
		
        private bool SendPacket(uint a, byte[] p, uint l)
        {
            if (!BBUSrdy())
            {
                errorMessage = "SendPacket --*ERROR*-- communication channel not ready on operation start";
                return false;
            }

            m_Registers.BBUSA.REGNUM_W.SValue = a;		// address
            m_Registers.BBUSA.RWflag_W.SValue = 1;		// 1=write
            // Command 0 is used here, unlike the 1 of single-word writes, and the packet transfer
            // itself is left to BBUSD.
            m_Registers.BBUSA.CMD_W.SValue = 0;		// 1=data waiting
            m_Registers.BBUSA.Sync();

            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS SenPacket to addr={0:X} len={1:X}", a, l);

            return m_Registers.BBUSD.SendPacket(p, l);
        }

        /// <summary>
        /// Same as SendPacket except that the buffer goes to BBUSD.SendPacketSwap.
        /// </summary>
        private bool SendPacketSwap(uint a, byte[] p, uint l)
        {
            if (!BBUSrdy())
            {
                errorMessage = "SendPacketSwap --*ERROR*-- communication channel not ready on operation start";
                return false;
            }

            m_Registers.BBUSA.REGNUM_W.SValue = a;		// address
            m_Registers.BBUSA.RWflag_W.SValue = 1;		// 1=write
            m_Registers.BBUSA.CMD_W.SValue = 0;		// 1=data waiting
            m_Registers.BBUSA.Sync();

            if (HWDebugging.Trace.BBUStrace)
                HWEnv.WriteLine("BBUS SenPacketSwap to addr={0:X} len={1:X}", a, l);

            return m_Registers.BBUSD.SendPacketSwap(p, l);
        }

        #endregion

        #region interface 

        /// <summary>
        /// SpiRead(ushort address, out ushort dataword)
        /// Output received data only if the current address is 
        /// same as the earlier issued address
        /// 
        /// Not good for registers with RCV_CLR bit: 
        /// rcv_clr changes internal data and repare for next read
        /// Address of such register, for example, BBUSA, will be destroyed 
        /// </summary>	
        public ushort SpiRead(uint addr)
        {
            uint last_rcv = 0;//default value
            // On any failure last_rcv stays 0 or is set to 0, so the returned word is 0 and only
            // ok tells the two apart.
            m_ok= BBUSreadReg(addr, ref last_rcv);

            return (ushort)(last_rcv & MASK);
        }

        /// <summary>
        /// SpiWrite(ushort address, ushort data)
        /// output received data only if the current received address is 
        /// same as the earlier issued written address
        /// because after address write,
        /// there is always transmission for previous address, ignore it!!!
        /// </summary>
        public bool SpiWrite(uint addr, ushort data)
        {
            m_ok = BBUSwriteReg(addr, (uint)data);

            return m_ok;
        }
        
        /// <summary>
        /// SpiWriteNoCheck(uint addr, ushort data)
        /// </summary>
        public void SpiWriteNoCheck(uint addr, ushort data)
        {
            // This still runs the full write with readback comparison and records it in m_ok. Only
            // the result is not returned.
            m_ok = SpiWrite(addr, data);
        }

        /// <summary>
        /// SpiWriteReadBack(ushort addr, ushort data)
        /// Returns false if readback do not match with written value or standard transmission error.
        /// </summary>
        public bool SpiWriteReadBack(uint addr, ushort data, ref ushort _readback)
        {
            // A write whose readback matches is followed by a separate read of the same address.
            // _readback is assigned only when that read succeeds.
            m_ok = BBUSwriteReg(addr, (uint)data);
            if (!m_ok) return m_ok;
            uint ok_response = 0;//default value
            m_ok = BBUSreadReg(addr, ref ok_response);
            if (m_ok)
                _readback = (ushort)(ok_response & MASK);
            else
                errorMessage = "communication error: BBUS Write/ReadBack failed";
            return m_ok;
        }

        public bool SpiGroupWrite(uint addr, byte[] p, uint l)
        {
            // Group writes leave m_ok unchanged, and their result is only in the return value.
            return SendPacket(addr, p, l);
        }
        
        public bool SpiGroupWriteSwap(uint addr,byte[] p,uint l)
        {
            return SendPacketSwap(addr,p,l);        
        }
             

        //presentation routine
        public void DumpReg()
        {
            throw new NotSupportedException();
        }
        #endregion


        public IEMB Emb
        {
            // Emb is read from the module. Assigning it throws.
            get { return m_BY.Emb; }
            set { throw new NotSupportedException(); }
        }
    } 
}
