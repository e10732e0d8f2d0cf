/*
 * Accumulates a running hash from 0: each value or character updates v to v * 66307 + value, in
 * int arithmetic.
 */
namespace zendenix.verify
{
    public class CheckSum
    {
        private int v;

        public CheckSum()
        {
        }

        public int Value
        {
            get { return v; }
        }

        public void Inc(int n1)
        {
            v = v * c + n1;
        }
        public void Inc(string str)
        {
            foreach (char c1 in str)
            {
                v = v * c + c1;
            }
        }
        private static int c = 66307;
    }
}
