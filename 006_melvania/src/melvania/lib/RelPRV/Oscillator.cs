/*
 * Presents one oscillator entry from a synthesizer configuration as an IOscillator. Numeric limits
 * come straight from the wrapped entry. Identity, activity and role are converted between enum
 * types by member name. Output dividers are wrapped one by one into a new array on each call.
 */
using System;
using System.Diagnostics;
namespace melvania.lib.RelPRV
{
    internal class Oscillator : melvania.lib.Interfaces.IOscillator
    {
        readonly melvania.lib.RelPRVClasses.OscillatorType m_o;
        internal Oscillator(melvania.lib.RelPRVClasses.OscillatorType _o)
        {
            m_o = _o;
        }
        #region IOscillator Members

        public melvania.lib.Interfaces.OscID ID
        {
            get {
                            melvania.lib.RelPRVClasses.OscIDType id = m_o.OscID;
                            // Converts by member name. The source value's ToString must name a
                            // member of OscID, or Enum.Parse throws ArgumentException; the two
                            // enums need not share numeric values.
                            return (melvania.lib.Interfaces.OscID)Enum.Parse(typeof(melvania.lib.Interfaces.OscID), id.ToString());
                        }
        }
        public int DividerMax
        {
            get {
                    return  m_o.DividerMax;
                }
        }

        public int DividerMin
        {
            get {
                return m_o.DividerMin;
            }
        }

        public int MultiplierMax
        {
            get {
                return m_o.MultiplierMax;
            }
        }

        public int MultiplierMin
        {
            get {
                return m_o.MultiplierMin;
            }
        }

        public double ReferenceHigh
        {
            get {
                return m_o.ReferenceHigh;
            }
        }

        public double ReferenceLow
        {
            get
            {
                return m_o.ReferenceLow;
            }
        }

        public melvania.lib.Interfaces.Activity Activity
        {
            get {
                    melvania.lib.RelPRVClasses.OscActivityType act = m_o.OscActivity;
                    // Uses the same name-based conversion as ID, so Activity must contain every
                    // name that OscActivityType produces.
                    return  (melvania.lib.Interfaces.Activity)Enum.Parse(typeof(melvania.lib.Interfaces.Activity), act.ToString());
                 }
        }

        public melvania.lib.Interfaces.OscRole Role
        {
            get {
                            melvania.lib.RelPRVClasses.OscRoleType r = m_o.OscRole;
                            return (melvania.lib.Interfaces.OscRole)Enum.Parse(typeof(melvania.lib.Interfaces.OscRole), r.ToString());
                        }
        }

        public melvania.lib.Interfaces.IOutputDivider[] GetOutputDividers()
        {
            melvania.lib.RelPRVClasses.OutputDividerType[] dd = m_o.OutputDivider;
            // Creates one OutputDivider per source entry in the same order, so index i here
            // matches OutputDivider[i] in the configuration.
            OutputDivider[] rv = new OutputDivider[dd.Length];
            for (int i = 0; i < dd.Length; i++)
            {
                rv[i] = new OutputDivider(dd[i]);
            }
            return rv;
        }
        #endregion
    }
}
