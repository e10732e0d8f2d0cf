/*
 * Defines the register set used to drive the ADC in dump mode. The set's constructor builds one
 * control register at offset 0x2 and preloads its fields, so the first sync sends those defaults.
 * Registers of this kind refuse to synchronise unless their parent set is active.
 */
using System;

using melvania.sc.ScanLib;
using melvania.lib.HWEnv;


namespace melvania.sc.HWCore
{

    #region registers

    /// <summary>
    /// Register set to control ADC in dump mode
    /// </summary>
    public class ADCDumpRegisters : ADCRegisters
    {

        public RegisterDUMPCSR DUMPCSR;

        public ADCDumpRegisters(LVDSModule _parent, string _name)
            : base(_parent, _name)
        {
            // The defaults fit their fields: 0x5F in the 7-bit DECIMATOR (maximum 0x7F), 0xC0 in
            // the 8-bit ID, and the send enable bit cleared.
            DUMPCSR = new RegisterDUMPCSR(this, "DUMPCSR", 0x2);
            DUMPCSR.DECIMATOR.SValue = 0x5F;
            DUMPCSR.ID.SValue = 0xC0;
            DUMPCSR.SNDCSRENB.SValue = 0;
        }

    }

    /// <summary>
    /// register, which is bank of the convolution register
    /// </summary>
    public class ADCDumpRegister : ADCRegister
    {

        public ADCDumpRegister(ADCRegisters mm, string _id, uint _offset)
            : base(mm, _id, _offset) { }

        public override void _Sync()
        {
            // This guard runs before any transfer, so an inactive set makes every sync of a dump
            // register throw instead of touching hardware.
            if (!ParentSet.Active) throw new ApplicationException("Attempt to synchronize DUMP register while not in dump mode");
            base._Sync();
        }

    }

    public class RegisterDUMPCSR : ADCDumpRegister
    {
        public CSRField DECIMATOR;
        public CSRField ID;
        public CSRBit SNDCSRENB;

        public RegisterDUMPCSR(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, (uint)_offset)
        {
            // Together the three fields fill a 16-bit word: DECIMATOR in bits 0–6, ID in bits 7–14
            // and SNDCSRENB in bit 15.
            DECIMATOR = new CSRField(this, "DECIMATOR", 0, 7);
            ID = new CSRField(this, "ID", 7, 8);
            SNDCSRENB = new CSRBit(this, "SNDCSRENB", 15);
        }
    }
    #endregion
}
