/*
 * Register classes for the convolution section, accessed as external SPI registers.
 * RegisterCNVDATA places a write-only DATAOUT and a read-only DATAIN on the same 16 bits. Setting
 * Value or ForcedValue stores the word and sends it at once through Dataout, while reading Value
 * returns DATAIN's HValue. Its _Sync is empty, so the generic synchronisation sends nothing for
 * this register. The remaining classes only define bit layouts, and the send control bits start
 * cleared.
 */
using System;
using melvania.sc.ScanLib;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{

    // Part of ADC Register, external SPI registers
    #region registers

    // CSR and accumulator registers

    public class RegisterCNVDATA : ADCConvolutionRegister
    {
        public CSRField DATAOUT;
        public CSRField DATAIN;

        public RegisterCNVDATA(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            // DATAOUT and DATAIN both cover bits 0–15, and their access modes decide which one is
            // used in each direction.
            DATAOUT = new CSRField(this, "DATAOUT", 0, 16, AccessMode.WO);
            DATAIN = new CSRField(this, "DATAIN", 0, 16, AccessMode.RO);
        }

        #region access
        public ushort Value
        {
            get
            {
                return (ushort)DATAIN.HValue;
            }
            set
            {
                DATAOUT.SValue = value;
                Dataout();
            }
        }
        /// <summary>
        /// This setter behaves exactly like the setter of Value, but the property cannot be read.
        /// </summary>
        public ushort ForcedValue
        {
            set
            {
                DATAOUT.SValue = value;
                Dataout();
            }
        }

        #endregion

        /// <summary>
        /// This is a special case - SPI registers with Receive;
        /// and HID determines what register should be initiated 
        /// by action - this is especially important for BY73 102
        /// </summary>
        public override void _Sync()
        {
        }

        public void Dataout()
        {
            bool ok = false;
            if (!ParentSet.Active) throw new ApplicationException("Attempt to synchronize Convolution register while not in dump mode");
            // The whole register word is sent, and the SPI address comes from SPIOffset.
            ushort data = (ushort)SValue();
            ok = parent.SpiWrite(SPIOffset, data);

            // A failed write only logs a message and the call stack, and nothing is thrown or
            // returned to the caller. In emulation mode failures are not reported at all.
            if (!EmulationMode && !ok)
            {
                HWDebugging.DiagnosticMessage(string.Format("SpiWrite Returned failure in {0}", FullName));
                HWDebugging.DiagnosticMessage(new System.Diagnostics.StackTrace().ToString());
            }
        }
    }

    public class RegisterSENDCSR : ADCConvolutionRegister
    {

        public CSRBit SNDCSRENB;
        public CSRBitWO SNDCSRRST;

        public RegisterSENDCSR(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            SNDCSRENB = new CSRBit(this, "SNDCSRENB", 15);
            // Both bits are cleared at construction, so send stays disabled and reset stays
            // inactive until set explicitly.
            SNDCSRENB.SetOff();
            SNDCSRRST = new CSRBitWO(this, "SNDCSRRST", 8);
            SNDCSRRST.SetOff();
        }
    }


    public class RegisterCNVCSR : ADCConvolutionRegister
    {

        public CSRField CNVCSRLEN;
        public CSRField CNVCSRSFT;
        public CSRBit CNVCSRENB;

        public RegisterCNVCSR(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            // Bits 0–9 hold the length (0–1023), bits 10–12 the shift (0–7) and bit 15 the enable.
            CNVCSRLEN = new CSRField(this, "CNVCSRLEN", 0, 10);
            CNVCSRSFT = new CSRField(this, "CNVCSRSFT", 10, 3);
            CNVCSRENB = new CSRBit(this, "CNVCSRENB", 15);
        }
    }

    public class RegisterCNVID : ADCConvolutionRegister
    {

        public CSRField CNVID;
        public CSRFieldRO CSM;

        public RegisterCNVID(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            // The field is declared as CSRField but holds a write-only instance, while CSM in bits
            // 8–15 is read-only.
            CNVID = new CSRFieldWO(this, "CNVID", 0, 8);
            CSM = new CSRFieldRO(this, "CSM", 8, 8);
        }
    }

    #endregion
}
