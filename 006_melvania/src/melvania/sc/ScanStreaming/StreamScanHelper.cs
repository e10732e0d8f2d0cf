using System;
using System.IO;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
	public abstract class StreamScanHelper : IStreamScanHelper
	{
		#region Abstract Methods

		public abstract StreamFormatDescriptor CreateStreamDescriptor();

		public abstract bool PrepareForScan();
		public abstract void PrintDescription(TextWriter _log);
		
		#endregion

		protected IMCBspModule Digital;



		public IMCBspModule getCommunicationModule()
		{
			return Digital;
		}

		public StreamScanHelper(IMCBspModule _m)
		{
			Digital = _m;
		}
		/// <summary>
		/// Number of incoming samples to skip at the start of a scan, 10000 unless overridden.
		/// </summary>
		public virtual int InitialSkip
		{
			get { return 10000; }
		}

		public melvania.sc.HWCore.LVDSModule GetADC()
		{
			IMCBspModule m = Digital;
			LVDSModule l = m.LVDS;
			if (l == null)
			{
				throw new ApplicationException(String.Format(" {0} -- can not get ADC Module {1}", GetType(), m.LVDS));
			}
			return l;
		}

		protected RecordStreamDescriptorV2 GetStreamRecordDescriptor()
		{
			RecordStreamDescriptorV2 d = null;
			// Only BY7X communication modules have a stream record descriptor; any other module
			// throws.
			if (Digital is BY7XModuleBase)
			{
				d = new RecordStreamDescriptorV2USB();
			}
			else
			{
				throw new ApplicationException(String.Format(" *** CreateStreamDescriptor : unsupported Communication Module",Digital.GetType()));
			}
			return d;
		}



		// Angular and Time skip - Hardware Parameters
		// A bit mask containing mirror segment will be extracted from the 
		// incoming stream.
		// The data received and corresponding to the bits==1  in the mask, will be passed
		// to downstream
		// It is essential that MirrorPulse pulse is issued in the middle of the "working range"
		// to make it secure 
		// Len is the total length of the mask, which is determined by the task
		protected byte[] AngularMask;
		protected int MirrorPulse;	// Segment of the CBUS parameter set of hardware to issue Mirror Pulse
		protected int PanPulse;		// CBUS parameter number 
		
		public void SetAngularMask(byte[] _angmask, int _mirrorPulse, int _panPulse)
		{
			AngularMask = _angmask;
			MirrorPulse = _mirrorPulse;
			PanPulse = _panPulse;
		}

	}
}
