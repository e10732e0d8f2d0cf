/*
 * Sine and cosine tables whose indexer works out each entry on demand. Entry ind is ConvMultiplier
 * times sin or cos of 2π·ind·WW/WP, truncated to int and then cast to ushort. Indices at or beyond
 * WP give 0.
 */
using System;

namespace melvania.sc.HWCore
{
    public class ConvolutionSin : ConvolutionTable
    {
        public ConvolutionSin(uint _wp, uint _ww, int _mult, uint _maxSize)
            : base(_wp, _ww, _mult, _maxSize)
        {
        }

        public override ushort this[uint ind]
        {
            get
            {
                // With zero periods the table has a single nonzero entry, 1024, at index 0.
                if (WW == 0)
                    return (ushort)((0 == ind) ? 1024 : 0);

                CheckIndex(ind);
                ushort ret = 0;
                double result = 0.0;
                if (ind < WP)
                {
                    result = Math.Sin(2 * Math.PI * ind * WW / WP);
                    // In the default unchecked context a negative product wraps around. For
                    // example, with WP 8, WW 1 and multiplier 1000, index 6 gives -1000, which is
                    // stored as 64536.
                    ret = (ushort)(int)(ConvMultiplier * result);
                }
                return ret;
            }
        }
    }

    public class ConvolutionCos : ConvolutionTable
    {
        public ConvolutionCos(uint _wp, uint _ww, int _mult, uint _maxSize)
            : base(_wp, _ww, _mult, _maxSize)
        {
        }

        public override ushort this[uint ind]
        {
            get
            {
                if (WW == 0)
                    return (ushort)((0 == ind) ? 16255 : 0);

                CheckIndex(ind);
                ushort ret = 0;
                double result = 0.0;
                if (ind < WP)
                {
                    result = Math.Cos(2 * Math.PI * ind * WW / WP);
                    ret = (ushort)(int)(ConvMultiplier * result);
                }
                return ret;
            }
        }
    }
}
