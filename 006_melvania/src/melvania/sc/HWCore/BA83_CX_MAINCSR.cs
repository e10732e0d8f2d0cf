/*
 * Defines the ADC main control register. MAINCSRBase lays out its fields and their starting
 * values. BA83_CX_MAINCSR replaces the sync path with a direct SPI write, so it does not first
 * sync a main CSR. When SPI checking is traced, the write is read back, a failure is logged with a
 * stack trace, and VerifyWrite runs; otherwise the value is written without a check.
 */
using System;
using System.Diagnostics;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class MAINCSRBase : ADCRegister
    {
        /// <summary>
        /// The offset goes unchanged to ADCRegister, which adds 32, so offset 0 lands at 32. CSL is
        /// bit 1 and starts cleared. CHNLRANGE starts at bit 3, is 4 bits wide and starts at 0xf.
        /// RESET is write-only at bit 7 and starts on. EMU is 2 bits at bit 8. LOCK1 and LOCK2 are
        /// read-only at bits 10 and 11.
        /// </summary>
        public MAINCSRBase(ADCRegisters mm, uint _offset)
            :
            base(mm, "MAINCSR", _offset)
        {
            CSL = new CSRBit(this, "CSL ", 1);
            CSL.SValue = 0;
            CHNLRANGE = new CSRField(this, "CHNLRANGE ", 3, 4);
            CHNLRANGE.SValue = 0xf;

            RESET = new CSRBitWO(this, "RESET ", 7);
            RESET.SetOn();

            EMU = new CSRField(this, "EMU ", 8, 2);
            EMU.SValue = 0;

            LOCK1 = new CSRBitRO(this, "LOCK1 ", 10);
            LOCK2 = new CSRBitRO(this, "LOCK2 ", 11);

        }
        /// <summary>
        /// Only writes a trace line, and derived classes may override it.
        /// </summary>
        public virtual void Reload()
        {
            if (HWDebugging.Trace.trace)
            {
                HWEnv.WriteLine(" Reload in " + FullName);
            }
        }

        public CSRBit CSL;
        public CSRField CHNLRANGE;
        public CSRBitWO RESET;
        public CSRField EMU;
        public CSRBitRO LOCK1;
        public CSRBitRO LOCK2;
    }
    public class BA83_CX_MAINCSR : MAINCSRBase
    {
        public BA83_CX_MAINCSR(ADCRegisters mm, uint _offset)
            :
            base(mm, _offset)
        {
        }
        /// <summary>
        /// Casting a negative int to uint wraps it to a large offset.
        /// </summary>
        public BA83_CX_MAINCSR(ADCRegisters mm, int _offset)
            :
            this(mm, (uint)_offset)
        {
        }
        #region MCBspRegister
        /// <summary>
        /// Neither ADCRegister._Sync nor the base sync runs here, so the value reaches the bus only
        /// through the SPI calls below.
        /// </summary>
        public override void _Sync()
        {
            // The software copy of the register is truncated to 16 bits before it is sent.
            ushort tosend = (ushort)SValue();
            bool fOk = false;
            if (HWDebugging.Trace.CheckSPIOP)
            {
                HWEnv.WriteLine("Sync in: {0} = 0x0{1:X4}", FullName, tosend);
            }
            // An inactive set is only reported, and the write still goes ahead.
            if (!ParentSet.Active)
            {
                HWDebugging.DiagnosticMessage(
                    String.Format("Attempt to Synchronise {0} while parent register set is not active",
                        FullName)
                    );
            }
            if (HWDebugging.Trace.CheckSPIOP)
            {
                fOk = parent.SpiWriteReadBack(
                    SPIOffset,
                    tosend,
                    ref _HResult);
                if (!fOk)
                {
                    HWDebugging.DiagnosticMessage(
                        String.Format("SpiWrite Returned failure in {0}", FullName)
                    );
                    HWDebugging.DiagnosticMessage(new System.Diagnostics.StackTrace().ToString());
                }
            }
            else
            {
                parent.SpiWriteNoCheck(
                    SPIOffset,
                    tosend
                    );
            }
            if (HWDebugging.Trace.CheckSPIOP)
            {
                VerifyWrite();
            }
        }
        #endregion
    }
}
