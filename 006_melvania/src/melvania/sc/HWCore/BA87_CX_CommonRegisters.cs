/*
 * Builds the register map for clock management, the two ADC serial interfaces, per-channel pattern
 * checking and the DNAREG serial-number register. Each object is created at a fixed numeric offset
 * in this register set.
 */
#undef SIMULATE_BCM

using System.ServiceModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;

// Debugging
using melvania.lib.HWEnv;


namespace melvania.sc.HWCore
{
    public class BA87_CX_CommonRegisters : BA_CX_CommonRegisters
    {
        public const int maxAdcChan = 4;
        public DCMCSR dcm_adc;
        public DCMCSR dcm_bseq;
        public SERCSR[] sercsr;
        public PTRNCHK[] ptrnchk;
        public DNAREG dnareg;
        public ADS62P4X[] ads62p4x;

        public BA87_CX_CommonRegisters(LVDSModule _parent, string _name) : base(_parent, _name)
        {
            // Clock Management
            dcm_adc = new DCMCSR(this, "DCM_ADC", 1);
            dcm_bseq = new DCMCSR(this, "DCM_BSEQ", 12);

            // ADC registers
            sercsr = new SERCSR[2];
            sercsr[0] = new SERCSR(this, "SERABCSR", 14);
            sercsr[1] = new SERCSR(this, "SERCDCSR", 15);

            // One pattern checker per ADC channel, at offsets 24 to 27 for indexes 0 to 3.
            ptrnchk = new PTRNCHK[maxAdcChan];
            ptrnchk[0] = new PTRNCHK(this, "PTRNCHKA", 24);
            ptrnchk[1] = new PTRNCHK(this, "PTRNCHKB", 25);
            ptrnchk[2] = new PTRNCHK(this, "PTRNCHKC", 26);
            ptrnchk[3] = new PTRNCHK(this, "PTRNCHKD", 27);

            // Each ADS62P4X wraps one serial-interface register, so ads62p4x[i] works through
            // sercsr[i]; sercsr must therefore be filled first.
            ads62p4x = new ADS62P4X[2];
            ads62p4x[0] = new ADS62P4X(sercsr[0]);
            ads62p4x[1] = new ADS62P4X(sercsr[1]);

            dnareg = new DNAREG(this, "DNAREG", 30);
        }
    } // class BA87_CX_CommonRegisters
}
