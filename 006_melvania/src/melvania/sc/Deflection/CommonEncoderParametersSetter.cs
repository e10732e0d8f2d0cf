/*
 * Copies the XIL divider, encoder divider, encoder count and secondary-encoder flag from an
 * ITmlParameters source into the inherited encoder settings, and derives TmlCircle from them.
 */
using melvania.lib.Interfaces;

namespace melvania.sc.Deflection
{
    public class CommonEncoderParametersSetter: CommonEncoderParameters
    {
        public CommonEncoderParametersSetter(ITmlParameters ipr)
        {
            XilDivider = (ushort)ipr.XilDivider;
            EncoderDivider = ipr.EncoderDivider;
            EncCircle = (uint)ipr.EncoderCount;
            // Reads EncCircle, so it must stay after the line that sets it.
            TmlCircle = EncCircle / EncoderDivider;
            SecondaryEncoderEnabled = ipr.SecondaryEncoderEnabled;
        }
    }
}
