/*
 * Holds a static bit-reversal helper; the private constructor keeps it from being instantiated.
 */
using melvania.lib.Interfaces;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
    public class Hwutil
    {
        private Hwutil() { }

        /// <summary>
        /// Reverses the low k bits; d=3, k=4 gives 12.
        /// </summary>
        public static int ReverseBits(int d, int k)
        {
            int res = 0;
            for (int n = 0; n < k; n++)
            {
                int n1 = (d >> n) & 0x1;
                res = res | (n1 << (k - 1 - n));
            }
            return res;
        }
    }
}
