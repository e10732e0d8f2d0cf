/*
 * Modulation functional block on a CBUS station whose one operation here selects the low-frequency
 * filter. The filter mode is fixed at construction. SetFilter then writes 0 or 1 to the hardware
 * parameter "L0_R". The value is either forced by the mode or derived from the requested low
 * frequency.
 */
using melvania.sc.HWCore;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class FBModulation : CBUSFunctionalBlock
    {
        protected CBUSHParameter LFModulation;
        protected CBUSHParameter HFModulation;
        protected CBUSHParameter LFFilter;
        protected ModulationFilterMode m_FilterMode;

        /// <summary>
        /// With this constructor m_FilterMode keeps its default, the enum member whose numeric
        /// value is 0.
        /// </summary>
        public FBModulation(CBUSStation stn)
            :base(stn)
        {
        }

        public FBModulation(
            CBUSStation stn,
            ModulationFilterMode _m)
            :this(stn)
        {
            m_FilterMode = _m;
        }

        public override string name()
        {
            return "FBModulation";
        }

        public override string Id
        {
            get
            {
                return "Modulation";
            }
        }
        public void SetFilter(double lf)
        {
            switch (m_FilterMode)
            {
                case ModulationFilterMode.FilterAuto:
                    // Auto mode maps 3.0 to 7.5 to setting 0 and 7.5 to 13.0 to setting 1. Exactly
                    // 7.5 meets the first test, so it gets 0.
                    if (lf <= 7.5 && lf >= 3.0)
                    {
                        this.SetHParameter("L0_R", 0);
                        return;
                    }
                    if (lf <= 13.0 && lf >= 7.5)
                    {
                        this.SetHParameter("L0_R", 1);
                        return;
                    }

                    // Outside 3.0 to 13.0 the request is logged and the nearer side is used, so
                    // 2.0 gives 0 and 20.0 gives 1. A NaN fails both comparisons and leaves the
                    // parameter unchanged.
                    melvania.lib.HWEnv.HWEnv.Log.WriteLine("FBFilter: unsupported low frequency {0}", lf);
                    if (lf <= 7.5)
                    {
                        this.SetHParameter("L0_R", 0);
                    }
                    else if (lf >= 7.5)
                    {
                        this.SetHParameter("L0_R", 1);
                    }
                    return;
                case ModulationFilterMode.FilterLow:
                    this.SetHParameter("L0_R", 0);
                    return;
                case ModulationFilterMode.FilterHigh:
                    this.SetHParameter("L0_R", 1);
                    return;
                // Any other mode value leaves L0_R untouched.
                default:
                    return;
            }
        }
    }
}
