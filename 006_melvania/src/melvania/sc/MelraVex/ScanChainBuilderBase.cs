/*
 * Builds the processing chain segment for one scan recording from the ADC function block
 * registered with ModuleManager. A fast chain extracts a stop chain starting at 0 and wraps it
 * with FastScanSegment; otherwise the stop chain is built with sparm.len and wrapped with
 * CompressAndSaveSegment.
 */
using System;

namespace melvania.sc.MelraVex
{
	//------------------------------------------------------------------------------
	public class ScanChainBuilderBase:IChainBuilderBase
	{
		protected ScanLib.FBCommunicationModule m_com;
		public ScanChainBuilderBase(ScanLib.FBCommunicationModule m)
		{
			m_com = m;		
		}

		public virtual ScanStreaming.ChainSegment BuildScanChain(
			 ScanStreaming.ScanRecordParams sparm
			, ScanLib.IScanRun scanner
			, ScanStreaming.StreamScanHelper _Helper)
		{

			ScanStreaming.ChainSegment ret = null;
			try
			{
				// If the ADC block is not an FBADCChainBuilder the cast yields null and the next
				// call throws; like any other exception, that is logged and null is returned.
				melvania.sc.ScanLib.FBADCChainBuilder fb = ScanLib.ModuleManager.Instance.Fblocks[ScanLib.FBRole.ADC] as melvania.sc.ScanLib.FBADCChainBuilder;

                melvania.sc.ScanLib.IFilterBuilder FB = fb;

				ScanStreaming.ScanChainBase src;
				if (sparm.CreateFastChain)
				{
					src = FB.ScanExtractStopChain(0, _Helper);
					ret = FB.FastScanSegment(src, sparm, scanner);
				}
				else
				{
					src = FB.ScanExtractStopChain(null, null, sparm.len, _Helper);
					ret = FB.CompressAndSaveSegment(src, sparm, scanner);
				}


			}
			catch (Exception exc)
			{
				melvania.lib.Gen.LogWin.TraceError(exc);
			}
			return ret;
		}


	}
} // bs.sc.MelraVex
