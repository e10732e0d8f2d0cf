/*
 * Abstract base for the frequency functional block. Derived classes supply every frequency-control
 * member. This base reports the fixed identifier "FBFreq" and fetches synthesizer blocks by role
 * from the manager's block table. It takes its hardware presence entirely from the attached ADC
 * block.
 */
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
    public abstract class FBFreqBase : AggregateFunctionalBlock, IFFreq
    {

        protected double MainFreq;
        public IADC_BRA adc;

        public IFSynth FSynthByRole(FBRole r)
        {
            // The cast throws InvalidCastException when the block stored for that role does not
            // implement IFSynth.
            return (IFSynth)manager.Fblocks[r];
        }

        #region IFFreq members
        public abstract double Freq { get; }

        public abstract double LFreq { get; }

        public abstract double DF { get; }

        public abstract FreqDriverType GetFreqDriverType();

        public abstract IConvParameters[] SetFrequencies(IFState fs);

        public abstract IFStateLH FillFreqState(IPrvConfiguration cfg, 
            int ip);

        public abstract void RestoreFrequency();

        #endregion

        public override string Id
        {
            get
            {
                return "FBFreq";
            }
        }

        public override string name()
        {
            return Id;
        }
        protected double MainFrequency()
        {
            return manager.GetMainFrequency();
        }

        public override bool CheckHardwarePresence()
        {
            // Presence comes from the ADC block alone and is cached in FBHardwarePresent. adc must
            // be assigned, and must be a FunctionalBlock, before this is called.
            FBHardwarePresent = ((FunctionalBlock)adc).CheckHardwarePresence();
            return FBHardwarePresent;
        }
    }

}
