/*
 * Forwards each media sample to its first output pin and reports progress as a whole percentage of
 * FullTime elapsed. The first sample after FullTime is set starts the clock, and the handler is
 * called only when the percentage changes.
 */
using System;
using melvania.lib.Streaming;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanStreaming
{
	#region ProgressUpdateFilter class
	[DeclareInPin("IN",typeof(PacketInputPin),50)]
	[DeclareBaseOutPin("OUT")]    
	public class ProgressUpdateFilter:BasePacketFilter,IProgressUpdateFilter
	{
		#region Private data 
		int m_BufSize;
		private int m_prev = -1;
		private IncrementEventHandler m_Progress;
		private long m_FullTime;
		private long EndTime;
		private bool qStarted = false;
		#endregion
		#region constructor
		public ProgressUpdateFilter(IFilterChain _ch):base("ProgressUpdate",_ch)
		{	}
		#endregion
		#region public items

		#region interface IProgressUpdateFilter
        public IncrementEventHandler Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; }
        }

		protected override bool ProcessSample(string name,CMediaSample smp)

		{
			DateTime dtt = DateTime.UtcNow;
			long time = dtt.Ticks;
			if (!qStarted) 
			{
				EndTime = time + m_FullTime;
			}
			qStarted = true;
			m_OutPins[0].Deliver(smp);
			// Example: with FullTime 10 s and 4 s elapsed, f is 0.4 and p is 40.
			double f = 1.0-(double)(EndTime-time)/(double)m_FullTime;
			int p = (int)(f*100.0);
			if (p <0 )
				p = 0;
			if (p > 100)
				p = 100;
			if (m_prev != p)
			{
				m_prev = p;
				if(m_Progress!=null)
					m_Progress(p);
			}
			return false;
		}
		public long FullTime
		{
			set 
			{
				// Clamped to at least 1 so the division in ProcessSample never divides by zero;
				// setting it also restarts the clock.
				m_FullTime = Math.Max(value,1);
				qStarted = false;
			}
		}
		#endregion interface IProgressUpdateFilter
		#endregion publicitems
		protected override bool OnInnerError(Exception e)
		{
			if (e!=null)
				HWEnv.WriteLine(e.ToString());
			else
				HWEnv.WriteLine("Unknown error!!!");
			return base.OnInnerError(e);
		}
		#region protected items
		/// <summary>
		/// Packet samples are neither forwarded nor counted toward progress.
		/// </summary>
		protected override bool ProcessSample(PacketSample smp)
		{

			return false;
		}

		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			m_InputFormat=_in.Format;
			m_BufSize=_in.PacketSize;
			BaseOutputPin _bo = OutPins["OUT"] as BaseOutputPin;
			_bo.Format = _in.Format;
			_bo.m_PacketSize = _in.PacketSize;
		}
		#endregion protected items
	}
	#endregion PacketFilter class
}
