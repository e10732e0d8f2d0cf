/*
 * Adds a synthesizer station's oscillators and modulation filter ranges to the description. Each
 * call wraps every source entry in a new library object, keeping source order.
 */
using melvania.lib.RelPRVClasses;
namespace melvania.lib.RelPRV
{
    internal class FSynthStationDescriptionEx :FSynthStationDescription, Interfaces.IFSynthStationDescriptionEx
    {
        readonly private SYNTHESIZERType m_sy;
        internal FSynthStationDescriptionEx(string _name, melvania.lib.RelPRVClasses.CBUSStationType pars, melvania.lib.RelPRVClasses.CBUS_ParameterType[] _cbps )
            :base( _name, pars, _cbps )
        {
            // pars must be a SYNTHESIZERType; any other station type throws InvalidCastException
            // here.
            m_sy =(melvania.lib.RelPRVClasses.SYNTHESIZERType) pars;
        }
        #region IFSynthStationDescriptionEx Members

        public melvania.lib.Interfaces.IOscillator[] GetOscillators()
        {
            melvania.lib.RelPRVClasses.OscillatorType[] osc = m_sy.Oscillators;
            // Builds a new array on each call, so callers can keep or change it without affecting
            // this description.
            Oscillator[] rv = new Oscillator[osc.Length];
            for (int i = 0; i < osc.Length; i++)
            {
                rv[i] = new Oscillator(osc[i]);
            }
            return rv;
        }

        public melvania.lib.Interfaces.IFilterRange[] GetFilterRanges()
        {
            melvania.lib.RelPRVClasses.FilterRangeType[] ar = m_sy.ModulationFilter;
            FilterRange[] rv = new FilterRange[ar.Length];
            for (int i = 0; i < ar.Length; i++)
            {
                rv[i] = new FilterRange(ar[i]);
            }
            return rv;
        }
        #endregion
    }
}
