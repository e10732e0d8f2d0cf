/*
 * Ownerless marker sample signalling end of stream; Dispose only clears its in-use flag.
 */
namespace melvania.lib.Streaming {
	public class EndOfStreamSample : CMediaSample
	{
		public EndOfStreamSample()
		{
		    m_Owner = null;
		}
	}
}
