namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Sometimes it's useful to globally store device types, e.g.. binary mode in adis
    /// </summary>
    public abstract class AggregateFunctionalBlock : FunctionalBlock
    {
        public AggregateFunctionalBlock()
        {
        }

        /// <summary>
        /// A no-op, so subclasses need not override it.
        /// </summary>
        public virtual void Init()
        {
            // this should not be abstract, but must have this signature.
        }
    }
}
