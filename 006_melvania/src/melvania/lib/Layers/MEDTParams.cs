/*
 * Holds the settings that turn layer values into display colors: a value range, a period step,
 * colors and three mode flags. The four constructors set the same default colors and differ only
 * in where the range comes from. The range is either fixed at 0–20000, read from an image or mask
 * through MinMax, or found by scanning a layer's cells. SyncUp and SyncDown move most of the
 * settings to and from an IParams store under "ME_" keys. GetColorConvertor picks a value-to-color
 * converter from period, saturate and UseNegative.
 */
using System;
using System.Drawing;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using norlania.lib.math;

namespace melvania.lib.Layers
{
    /// <summary>
    /// Lets a property grid show an instance as an expandable nested entry.
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class MEDTParams
    {
        private int m_VisibilityRank = 1;
        /// <summary>
        /// Static, so every instance shares this pair. GetColorConvertor uses it for negatives only
        /// when UseNegative is set, so changing it affects converters built later by any instance.
        /// </summary>
        public static Color MinNegative = Color.Black;
        public static Color MaxNegative = Color.Red;

        /// <summary>
        /// Fixed defaults: the range is 0 to 20000 and DistStep equals that span.
        /// </summary>
        public MEDTParams()
        {
            this.MaxColor = Color.Lime;
            this.MinColor = Color.Black;
            this.MaxAltColor = Color.FromArgb(255, 0, 0);
            this.MinAltColor = Color.FromArgb(64, 0, 0);
            this.OutColor = Color.FromArgb(64, 64, 64);
            this.MaxValue = 20000.0;
            this.MinValue = 0.0;
            this.DistStep = 20000.0;
            this.period = true;
            this.saturate = true;
            this.UseNegative = false;
        }

        public MEDTParams(IAmpImage amp, string layer)
        {
            this.MaxColor = Color.Lime;
            this.MinColor = Color.Black;
            this.MaxAltColor = Color.FromArgb(255, 0, 0);
            this.MinAltColor = Color.FromArgb(64, 0, 0);
            this.OutColor = Color.FromArgb(64, 64, 64);
            // Element 0 is read as the minimum and element 1 as the maximum. Math.Abs keeps
            // DistStep positive even if they arrive reversed. For example, -5 and 15 give a step
            // of 20.
            double[] _MinMax = amp.MinMax(layer);
            this.MaxValue = _MinMax[1];
            this.MinValue = _MinMax[0];
            this.DistStep = Math.Abs(_MinMax[1] - _MinMax[0]);
            this.period = true;
            this.saturate = true;
            this.UseNegative = false;
        }

        public MEDTParams(IMaskViewContent amp, string layer)
        {
            this.MaxColor = Color.Lime;
            this.MinColor = Color.Black;
            this.MaxAltColor = Color.FromArgb(255, 0, 0);
            this.MinAltColor = Color.FromArgb(64, 0, 0);
            this.OutColor = Color.FromArgb(64, 64, 64);

            double[] _MinMax = amp.MinMax(layer);
            // The (int) casts truncate toward zero, but DistStep is taken from the raw values. For
            // example, -2.5 and 3.7 give MinValue -2, MaxValue 3 and DistStep 6.2.
            this.MaxValue = (int)_MinMax[1];
            this.MinValue = (int)_MinMax[0];
            this.DistStep = Math.Abs(_MinMax[1] - _MinMax[0]);
            this.period = true;
            this.saturate = true;
            this.UseNegative = false;
        }

        public MEDTParams(LayerA amp)
        {
            this.MaxColor = Color.Lime;
            this.MinColor = Color.Black;
            this.MaxAltColor = Color.FromArgb(255, 0, 0);
            this.MinAltColor = Color.FromArgb(64, 0, 0);
            this.OutColor = Color.FromArgb(64, 64, 64);

            // Visits each cell of the NX by NY grid through GetInt. MaxValue and MinValue start at
            // 0 because nothing sets them first, so the scan only widens a range that already
            // contains 0. For example, cells holding 5 to 9 give MinValue 0 and MaxValue 9.
            var mem = amp.Array;
            for (int x = 0; x < amp.NX; x++)
            {
                for (int y = 0; y < amp.NY; y++)
                {
                    var z = mem.GetInt(x, y);
                    if (z > MaxValue)
                        MaxValue = z;
                    if (z < MinValue)
                        MinValue = z;
                }
            }

            this.DistStep = Math.Abs(MaxValue - MinValue);
            this.period = true;
            this.saturate = true;
            this.UseNegative = false;
        }

        /// <summary>
        /// Builds a default instance and overwrites every instance setting. The Color members are
        /// structs, so the copy does not share them with this one. MinNegative and MaxNegative are
        /// static and are not copied.
        /// </summary>
        public MEDTParams Copy()
        {
            var pars = new MEDTParams();
            pars.VisibilityRank = VisibilityRank;
            pars.MaxColor = MaxColor;
            pars.MinColor = MinColor;
            pars.MaxAltColor = MaxAltColor;
            pars.MinAltColor = MinAltColor;
            pars.OutColor = OutColor;
            pars.MaxValue = MaxValue;
            pars.MinValue = MinValue;
            pars.DistStep = DistStep;
            pars.period = period;
            pars.saturate = saturate;
            pars.UseNegative = UseNegative;
            return pars;
        }

        [System.ComponentModel.Description("Visibility Rank")]
        [System.ComponentModel.Category("Misc")]
        public int VisibilityRank
        {
            get
            {
                return m_VisibilityRank;
            }
            set
            {
                m_VisibilityRank = value;
            }
        }

        /// <summary>
        /// A property grid lists properties, not fields. So MaxAltColor, MinAltColor and OutColor
        /// do not appear in the editor, despite their attributes. They are also not written by
        /// SyncDown or read by SyncUp.
        /// </summary>
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("MaxAltColor")]
        public Color MaxAltColor;

        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("MinAltColor")]
        public Color MinAltColor;

        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("OutColor")]
        public Color OutColor;

        Color m_MaxColor;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("MaxColor")]
        public Color MaxColor
        {
            get
            {
                return m_MaxColor;
            }
            set
            {
                m_MaxColor = value;
            }
        }

        Color m_MinColor;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("MinColor")]
        public Color MinColor
        {
            get
            {
                return m_MinColor;
            }
            set
            {
                m_MinColor = value;
            }
        }


        double m_MaxValue;
        [System.ComponentModel.Description("MaxValue")]
        [System.ComponentModel.Category("Misc")]
        public double MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                m_MaxValue = value;
            }
        }

        double m_MinValue;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("MinValue")]
        public double MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }

        double m_DistStep;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("Step")]
        public double DistStep
        {
            get
            {
                return m_DistStep;
            }
            set
            {
                m_DistStep = value;
            }
        }
        bool m_period;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("Periodic")]
        public bool period
        {
            get
            {
                return m_period;
            }
            set
            {
                m_period = value;
            }
        }
        bool m_saturate;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("Saturate")]
        public bool saturate
        {
            get
            {
                return m_saturate;
            }
            set
            {
                m_saturate = value;
            }
        }

        bool m_UseNegative;
        [System.ComponentModel.Category("Misc"), System.ComponentModel.Description("UseNegative")]
        public bool UseNegative
        {
            get
            {
                return m_UseNegative;
            }

            set
            {
                m_UseNegative = value;
            }
        }

        public void SyncUp(IParams ipars)
        {
            // Each key is applied only if present, so a missing key leaves the current value as it
            // is. Colors are read as ARGB integers, which matches SyncDown. UseNegative and the
            // alternate and out colors are not read.
            if (ipars.Has("ME_VisRank")) this.m_VisibilityRank = ipars.GetInt("ME_VisRank");
            if (ipars.Has("ME_MaxValue")) MaxValue = ipars.GetDouble("ME_MaxValue");
            if (ipars.Has("ME_MinValue")) MinValue = ipars.GetDouble("ME_MinValue");
            if (ipars.Has("ME_MaxColor")) MaxColor = Color.FromArgb(ipars.GetInt("ME_MaxColor"));
            if (ipars.Has("ME_MinColor")) MinColor = Color.FromArgb(ipars.GetInt("ME_MinColor"));
            if (ipars.Has("ME_Step")) DistStep = ipars.GetDouble("ME_Step");
            if (ipars.Has("ME_Periodic")) period = ipars.GetBool("ME_Periodic");
            if (ipars.Has("ME_Saturate")) saturate = ipars.GetBool("ME_Saturate");
        }

        public void SyncDown(IParams ipars)
        {
            // Writes all eight keys every time, so a SyncUp from the same store restores each of
            // these values.
            ipars.Set("ME_VisRank", VisibilityRank);
            ipars.Set("ME_MaxValue", MaxValue);
            ipars.Set("ME_MinValue", MinValue);
            // ToArgb paired with FromArgb in SyncUp keeps alpha as well as RGB.
            ipars.Set("ME_MaxColor", MaxColor.ToArgb());
            ipars.Set("ME_MinColor", MinColor.ToArgb());

            ipars.Set("ME_Step", DistStep);
            ipars.Set("ME_Periodic", period);
            ipars.Set("ME_Saturate", saturate);
        }

        /// <summary>
        /// Chooses one of five constructor calls. With period off, only Val2ColorBase over
        /// MinValue..MaxValue is used, and DistStep, saturate and UseNegative have no effect. With
        /// period on, the step is always passed. With saturate also on, the value range is passed
        /// as well, with a final true.
        /// </summary>
        public IVal2Color GetColorConvertor()
        {
            IVal2Color ret;

            if (period)
            {
                if (saturate)
                {
                    // With UseNegative, the negative colors come from the shared static pair.
                    // Without it, MinColor and MaxColor are passed again in their place.
                    if (UseNegative)
                        ret = new Val2ColorPeriodic(DistStep, // periodic
                                MinValue, MaxValue,                         // for positive
                                MinNegative, MaxNegative,                   // for negative
                                MinColor, MaxColor,                         // for saturated positive
                                true);                                      // colors for negative are saturated too
                    else  // NOT UseNegative paramater:
                        ret = new Val2ColorPeriodic(DistStep, // periodic
                                MinValue, MaxValue,                         // for positive
                                MinColor, MaxColor,                         // for negative ranges, 'cos they are Saturated, 
                                MinColor, MaxColor,                         // for saturated positives, 'cos they are Saturated
                                true);                                      // the colors for negative are saturated as well.
                }
                else // NOT Saturate paramater:
                {
                    // Without saturate, no value range is passed: only the step and two color
                    // pairs. So MinValue and MaxValue do not reach this converter.
                    if (UseNegative)
                        ret = new Val2ColorPeriodic(DistStep, // periodic
                                MinNegative, MaxNegative,                   // for negative
                                MinColor, MaxColor);                        // for saturated positive
                    else
                        ret = new Val2ColorPeriodic(DistStep, // periodic
                                MinColor, MaxColor,                         // for negative
                                MinColor, MaxColor);                        // for saturated positive
                }
            }
            else
            {
                // The only branch that builds a non-periodic converter.
                ret = new Val2ColorBase(MinValue, MaxValue, MinColor, MaxColor);
            }
            return ret;
        }
    }

}
