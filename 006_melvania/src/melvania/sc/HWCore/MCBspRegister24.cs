/*
 * Holds a public pair of low and high register references and has no behavior of its own.
 */
namespace melvania.sc.HWCore
{
    public class MCBspRegister24
    {
        public MCBspRegister24()
        {
        }

        public IRegisterLow m_Low;
        public IRegisterHigh m_High;
    }
}
