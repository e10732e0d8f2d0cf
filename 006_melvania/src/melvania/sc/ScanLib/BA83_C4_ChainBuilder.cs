/*
 * Five scan-chain builders share all behaviour of BA83_AX_ChainBuilder except one factory method.
 * Each overrides GetStreamScanHelper the same way: it takes the digital module from the manager's
 * communication module and passes it, with the conversion parameters and encoder data, to its own
 * ConvolutionHelper type. The caller gets back that helper as a plain StreamScanHelper. Stop
 * chains, segments and divider access come unchanged from the base classes.
 */
using melvania.lib.Streaming;
using melvania.sc.ScanStreaming;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public class BA83_C4_ChainBuilder: BA83_AX_ChainBuilder
	{
		public BA83_C4_ChainBuilder(LVDSModule m): base(m) {}
		
		public override StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, EncoderData _enc)
		{
			IMCBspModule dm = this.manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA83_C4(dm,cp,_enc);
		}
	}
	
	
	public class BA83_C5_ChainBuilder: BA83_AX_ChainBuilder
	{
		public BA83_C5_ChainBuilder(LVDSModule m): base(m) {}
		
		public override StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, EncoderData _enc)
		{
			IMCBspModule dm = this.manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA83_C5(dm,cp,_enc);
		}
	}
	
	public class BA87_C5_ChainBuilder: BA83_AX_ChainBuilder
	{
		public BA87_C5_ChainBuilder(LVDSModule m): base(m) {}
		
		public override StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, EncoderData _enc)
		{
			IMCBspModule dm = this.manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA87_C5(dm,cp,_enc);
		}
	}
	
	public class BA87_C7_ChainBuilder: BA83_AX_ChainBuilder
	{
		public BA87_C7_ChainBuilder(LVDSModule m): base(m) {}
		
		public override StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, EncoderData _enc)
		{
			IMCBspModule dm = this.manager.GetCommunicationModule().m_digital;
			return new ConvolutionHelperBA87_C7(dm,cp,_enc);
		}
	}

	public class BA83_A0_ChainBuilder: BA83_AX_ChainBuilder
	{
		public BA83_A0_ChainBuilder(LVDSModule m): base(m) {}
		
		public override StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, EncoderData _enc)
		{
			// Same steps as the other builders, but the communication module is first held in a
			// local variable; the helper still receives only its digital module.
			FBCommunicationModule comm = manager.GetCommunicationModule();
			IMCBspModule dm = comm.m_digital;
			return new ConvolutionHelperBA83_A0(dm,cp,_enc);
		}
	}
}
