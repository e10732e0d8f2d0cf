/*
 * Two abstract layers sit under the concrete chain builders. BA83_XX_ChainBuilder picks the scan
 * or extract chain type from its arguments and builds the scan segments. It also forwards
 * reference-divider calls to the parent module, which must implement IADC. BA83_AX_ChainBuilder
 * adds low-divider control through IADC_BR, so builders of that kind need a parent that implements
 * both interfaces.
 */
using System;
using melvania.lib.Streaming;
using melvania.sc.ScanStreaming;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public abstract class BA83_XX_ChainBuilder : FBADCChainBuilder
	{
		public abstract StreamScanHelper GetStreamScanHelper(IConvParameters[] cp, EncoderData _enc);
			
		public BA83_XX_ChainBuilder(LVDSModule m): base(m) 
		{
		}
		
		public override ScanChain ScanExtractStopChain(ulong len, StreamScanHelper _h)
		{
			ModuleManager.Instance.GetCommunicationModule();
			// A length of zero means no stop limit, so a plain ScanChain is built; any non-zero
			// length, e.g. 5000, gives a ScanStopChain limited to that length.
			ScanChain p = (len==0UL? new ScanChain(_h) : new ScanStopChain(_h,len));
			return p;
		}
		
		public override ScanChainBase ScanExtractStopChain(string sFromFile, string sToFile, ulong len, StreamScanHelper _h)
		{
			ModuleManager.Instance.GetCommunicationModule();
			// A non-null source file selects the chain that reads recorded data from that file;
			// null selects the live scan chain. Both receive the length limit and the target file.
			if (sFromFile!=null)
			{
				return new BA83FileExtractStopChain(_h,len,sFromFile,sToFile);
			}
			else
			{
				return new BA83ScanExtractStopChain(_h,len,sToFile);
			}
		}
		
		public override ChainSegment FastScanSegment(IFilterChain head,
		                                                    ScanRecordParams sparm, IScanRun scanner)
			
		{
			// The encoder data must be stored in sparm before the segment is built, because the
			// segment gets sparm in its constructor. The two segment methods below follow the same
			// order.
			sparm._encData = scanner.OperationModeManager.GetEncoderData();
			return new FastScanChainSegment(head, sparm, scanner);
		}
		
		public override ChainSegment CompressAndSaveSegment(IFilterChain head, ScanRecordParams sparm, IScanRun scanner)
		{
			sparm._encData = scanner.OperationModeManager.GetEncoderData();
			return new BY71_ECSSegment(head, sparm, scanner);
		}
		public override ChainSegment CompressSegment(IFilterChain head, ScanRecordParams sparm, IScanRun scanner, IBY71Processor processor)
		{
			sparm._encData = scanner.OperationModeManager.GetEncoderData();
			return new BY71_ECSSegmentStat(head, sparm, scanner, processor);
		}

		/// <summary>
		/// Throws ApplicationException when the parent is not an IADC, so each reference-divider
		/// method below fails the same way on an incompatible module.
		/// </summary>
		protected IADC GetADC()
		{
			IADC a = parent as IADC;
			if (a==null)
			{
				throw new ApplicationException("Incompatible ADC module");
			}
			return a;
		}
		
		public override int GetRefDivider()
		{
			return GetADC().GetRefDivider();
		}


		public override void SetRefDivider(int n)
		{
			GetADC().SetRefDivider(n);
		}

		public override void DisableRefA()
		{
			GetADC().DisableRefA();
		}
		
	}
	
	
	public abstract class BA83_AX_ChainBuilder : BA83_XX_ChainBuilder, IADC_BRA
	{
		public BA83_AX_ChainBuilder(LVDSModule m): base(m) {}

		public override string GetInfo()
		{
			// Needs both the IADC and IADC_BR views of the parent; with reference divider 4 and
			// low divider 2 the text is "Ref: 4, Low: 2".
			return String.Format("Ref: {0}, Low: {1}",GetRefDivider(),GetLowDivider());
		}
		
		protected IADC_BR GetADC_BR ()
		{
			IADC_BR a = parent as IADC_BR;
			if (a==null)
			{
				throw new ApplicationException("Incompatible ADC module");
			}
			return a;
		}

		public int GetLowDivider()
		{
			return GetADC_BR().GetLowDivider();
		}

		public void SetLowBitSeq(int n, byte[] seq)
		{
			IADC_BR bra = GetADC_BR();
			// Only a parent that also implements IADC_BRA gets the bit sequence. Any other IADC_BR
			// gets just n through SetLowDivider, and seq is dropped.
			if (bra is IADC_BRA)
			{
				((IADC_BRA)bra).SetLowBitSeq(n,seq);
			}
			else
			{
				bra.SetLowDivider(n);
			}
		}
		
		public void SetLowDivider(int n)
		{
			GetADC_BR().SetLowDivider(n);
		}

		public void DisableLowFreq()
		{
			GetADC_BR().DisableLowFreq();
		}

	}
	
}
