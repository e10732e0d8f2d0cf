/*
 * Pairs an integer value with how many times it has been seen, starting at one, for the tallies
 * kept by DistrStat. Instances are ordered by count alone.
 */
using System;

namespace melvania.sc.Deflection
{
    public class CountedValue : IComparable
    {
        public int Val;
        public int Count;

        public CountedValue(int v)
        {
            Val = v;
            Count = 1;
        }

        public CountedValue() { }

        /// <summary>
        /// Ordering ignores Val, so a sort puts the rarest values first; an argument of any other
        /// type throws ArgumentException.
        /// </summary>
        public int CompareTo(object x)
        {
            CountedValue cv = x as CountedValue;
            if (cv != null)
            {
                return Count.CompareTo(cv.Count);
            }
            throw new ArgumentException("object is not a CountedValue");
        }

        public override string ToString()
        {
            return String.Format("{0}*{1}", Val, Count);
        }
    }
}
