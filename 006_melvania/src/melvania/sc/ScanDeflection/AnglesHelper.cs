/*
 * Describes a scan's angle stream and prepares its hardware: it builds a record stream descriptor
 * holding one encoder record for each encoder axis with a nonzero pulse count, and sets up the
 * digital module's LVDS board. PrepareForScan reports not-ready on its first call and ready on
 * every call after it.
 */
using System.IO;
using melvania.sc.ScanStreaming;
using melvania.sc.HWCore;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanDeflection
{
	public class AnglesHelper : StreamScanHelper
	{
		public EncoderData m_EncoderData;

		/// <summary>
		/// Set by the first PrepareForScan call.
		/// </summary>
		bool m_inited = false;

		override public void PrintDescription(System.IO.TextWriter _log)
		{
		   _log.WriteLine("AnglesHelper");
		}
		public override int InitialSkip
		{
			get { return 0; }
		}
		public AnglesHelper(IMCBspModule _m)
			: this(_m, null)
		{
		}
		public AnglesHelper(IMCBspModule _m, EncoderData _ed)
			: base(_m)
		{
			m_EncoderData = _ed;
		}

		public void SetConvolutionNodes()
		{
			var m = Digital;
		}

		public override bool PrepareForScan()
		{
			if(!m_inited)
			{
				m_inited = true;
				// The first call only sets the flag and returns false.
				return false;
			}
			return true;
		}
		public void InitADC()
		{
			IMCBspModule m = Digital;
			BA83_A0_Module ba83 = m.LVDS as BA83_A0_Module;
			ba83.SetDumpMode(false);
			BA83_A0_MAINCSR mcsr = ba83.GetMainCSR();
			// Channel range 15 and EMU 0 are written to the main control register after dump mode
			// is turned off.
			mcsr.CHNLRANGE.SValue = 15;
			mcsr.EMU.SValue = 0;
		}
		public override StreamFormatDescriptor CreateStreamDescriptor()
		{
			RecordStreamDescriptorV2 sd = new RecordStreamDescriptorV2();
			DeviceType devType = DeviceType.BA83;
			// With no encoder data, the descriptor has no records.
			if (m_EncoderData != null)
			{
				// A zero pulse count leaves that axis out of the descriptor. Records are keyed by
				// source ID 0 or 1.
				if (m_EncoderData.EncMirror != 0)
				{
					EncoderRecordV2Descriptor enc = new EncoderRecordV2Descriptor(0);// Mirror angle Y
					enc.m_EncoderPulses = (uint)m_EncoderData.EncMirror;

					enc.m_DeviceType = devType;
					sd.Records.Add(enc.getSourceID, enc);
				}
				if (m_EncoderData.EncPan != 0)
				{
					EncoderRecordV2Descriptor enc = new EncoderRecordV2Descriptor(1);// Pan angle X
					enc.m_EncoderPulses = (uint)m_EncoderData.EncPan;
					enc.m_DeviceType = devType;
					sd.Records.Add(enc.getSourceID, enc);// Pan angle X
				}
			}
			return sd;
		}

	}
}
