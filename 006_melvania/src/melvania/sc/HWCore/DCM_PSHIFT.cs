namespace melvania.sc.HWCore
{
    /// <summary>
    /// One setting of the DCM phase shifter: steps from reset, direction and invert bits.
    /// shiftS is the phase signed by direction, so settings of both directions sort on one axis.
    /// </summary>
    public class DCM_PSHIFT
    {
        public int shiftV;
        public int shiftD;
        public int shiftI;
        public int shiftS;

        public DCM_PSHIFT(int v, int d, int i)
        {
            shiftV = v;
            shiftD = d;
            shiftI = i;
            shiftS = (d == 0) ? v : -v;
        }

        public string txt()
        {
            return string.Format("I={0} D={1} V={2} S={3}", shiftI, shiftD, shiftV, shiftS);
        }
    }
}
