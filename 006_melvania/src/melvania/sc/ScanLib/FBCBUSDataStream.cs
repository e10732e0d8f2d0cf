/*
 * A CBUS functional block that marks itself initialized on construction and reports fixed name and
 * Id strings; it never sets its public PID field.
 */
namespace melvania.sc.ScanLib
{
    public class FBCBUSDataStream : CBUSFunctionalBlock
    {
        public StreamPacketId PID;
        public FBCBUSDataStream(CBUSStation st)
            : base(st)
        {
            FBlockSInitialized = true;
        }
        public override string name()
        {
            return "FBCBUSDataStream";
        }
        public override string Id
        {
            get { return "BK02"; }
        }
    }
}
