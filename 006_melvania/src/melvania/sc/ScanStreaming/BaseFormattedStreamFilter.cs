/*
 * Stream filter base that keeps input and output formats: the input format is copied from the pin
 * once it receives a connection, and the output format only through a setter.
 */
using melvania.lib;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;

namespace melvania.sc.ScanStreaming
{
	public abstract class BaseFormattedStreamFilter : BaseStreamFilter
	{
		protected StreamFormatDescriptor m_InputFormat;
		protected StreamFormatDescriptor m_OutputFormat;

    /// <summary>
    /// Write-only, and derived filters may override it to react when the format is assigned.
    /// </summary>
    public virtual StreamFormatDescriptor OutputFormat
    {
      set
      {
        m_OutputFormat = value;
      }
    }

		public BaseFormattedStreamFilter(string name, IFilterChain _chain) : base(name, _chain)
		{
		}

		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			m_InputFormat = _in.Format;
		}

	}
}
