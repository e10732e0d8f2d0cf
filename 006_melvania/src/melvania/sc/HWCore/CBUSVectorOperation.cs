/*
 * Groups a named batch of CBUS operations for one device address. Write opcodes are paired with
 * their arguments by index, and read opcodes each have a slot for their result.
 */
namespace melvania.sc.HWCore
{
    public class CBUSVectorOperation
    {
        public ushort[] m_WriteOps;
        public ushort[] m_WriteArgs;

        public ushort[] m_ReadOps;
        public ushort[] m_ReadResults;
        public string m_name;
        public int m_address;

        public CBUSVectorOperation(string name, int dev, int nwrites, int nreads)
        {
            m_WriteOps = new ushort[nwrites];
            m_WriteArgs = new ushort[nwrites];
            // With nreads of zero, the read arrays stay null.
            if (nreads != 0)
            {
                m_ReadOps = new ushort[nreads];
                m_ReadResults = new ushort[nreads];
            }

            m_name = name;
            m_address = dev;
        }

        public void SetWriteArgs(int[] args)
        {
            // Copies by index and truncates each value to 16 bits. An input longer than the target
            // array throws IndexOutOfRangeException, and a shorter one leaves the later entries
            // unchanged.
            for (int i = 0; i < args.Length; i++)
                m_WriteArgs[i] = (ushort)args[i];
        }

        public void SetWriteOps(int[] ops)
        {
            for (int i = 0; i < ops.Length; i++)
                m_WriteOps[i] = (ushort)ops[i];
        }

        public void SetReadOps(int[] ops)
        {
            for (int i = 0; i < ops.Length; i++)
                m_ReadOps[i] = (ushort)ops[i];
        }

    }//CBUSVectorOperation 
}//melvania.sc.HWCore
