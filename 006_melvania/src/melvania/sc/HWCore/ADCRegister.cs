/*
 * Base class for registers in an ADC register set. Each register is placed 32 positions above the
 * offset it is given. Every sync first syncs the parent module's main control register and then
 * syncs the register itself.
 */
using melvania.lib.HWEnv;
using System;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for ADCRegister.
    /// </summary>
    public class ADCRegister : MCBspRegister
    {
        /// <summary>
        /// The offset passed to the base is raised by 32, so an ADC register given offset 8 is
        /// created at 40.
        /// </summary>
        public ADCRegister(ADCRegisters mm, string _name,
            uint _offset)
            :
            base(mm, _name, _offset + 32)
        {
            ParentSet = mm;
        }

        /// <summary>
        /// Sync order is a diagnostic if the set is inactive, then the main CSR, then this
        /// register. An inactive set is only reported and does not stop either write.
        /// </summary>
        public override void _Sync()
        {
            if (!ParentSet.Active)
            {
                HWDebugging.DiagnosticMessage(
                        String.Format("Attempt to Synchronize {0} while parent register set is not active",
                        FullName)
                    );
            }
            ParentSet.SyncMAINCSR();
            base._Sync();
        }
        protected override void VerifyWriteDiagnostics
            (ushort _expected, ushort _received)
        {
            // When a write check fails, the main CSR's fields are listed before the base
            // diagnostics run, so the log shows the control state next to the mismatch.
            ParentSet.ParentADC.GetMainCSR().ListAll();
            base.VerifyWriteDiagnostics(_expected, _received);
        }
        public ADCRegisters ParentSet;
    }
}
