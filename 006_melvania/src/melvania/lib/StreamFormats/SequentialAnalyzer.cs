using System;
using System.IO;

namespace melvania.lib.StreamFormats
{
	public class SequentialAnalyzer:StreamProcessorBase
	{
		/// <summary>
		/// In the FrameStartV1 layout each frame begins with these padding words and is exempt from
		/// sequence checking.
		/// </summary>
		private uint[] _ZentevikPadding = {0x0C00F001, 0xFFFF0080};
		public uint frames;
		public ulong m_read;
		public uint lastSequence;
		public bool sequenceStarted;
		public uint errcounter;
		public uint lost;
		public int maxBreak;

		public ulong ZeroQuadCounter;
		private const int _checkSize = 16;
		private int[] _check = new int[_checkSize];
		public long [,] Breaks = new long[100,4];
		public SequentialAnalyzer()
		{
		}

		public override StreamFormatDescriptor StreamFormat
		{
			set{
				base.StreamFormat = value;
      }
		}
		public override void Reset()
		{
			base.Reset ();
			frames = 0;
			m_read = 0;
			lastSequence = 0;
			sequenceStarted = false;
			errcounter = 0;
			lost = 0;
			maxBreak = 0;
      Breaks = new long[100,4];
			ZeroQuadCounter = 0;
		}

		public override bool  ProcessBuffer(IWordMem buf, uint _count)
		{
			frames ++;
			uint l=_count;
			m_read += _count;
			// the padding stuff does not work at start of file
			for(int i = 0; i < l; i++)
			{

        // The last four words of each EndOfFrameV2 frame are padding, so they are skipped.
        if (m_FramePadding == FramePaddingType.EndOfFrameV2 && i % m_FrameSize >= (m_FrameSize - 4))
				{
				// padding is taken by extractor which returns frame size - 4 as available, and the sequential stuff cannot be tested there for consistency
				}
				else
				{
					// in older auxiliary data formats device mode is flagged by padding quads at the start of each frame
					if (m_FramePadding == FramePaddingType.FrameStartV1 &&  (i% m_FrameSize < _ZentevikPadding.Length))
					{
						// Only the second padding word is checked, with its upper half forced on,
						// so only its low 16 bits are compared.
						if ( (i % m_FrameSize == 1) && (buf[i] | 0xffff0000) != _ZentevikPadding[1] )
						{
							LogError(i, buf);
						}
					}
					else
					{
						if (buf[i] == 0)
						{
							// If zero fillers are allowed, zero words are skipped and leave the
							// running sequence unchanged.
							if (m_ZeroFillers)
							{
								continue;
							}
							else
							{
							LogError(i, buf);
							 ZeroQuadCounter++;
							}
						}
    
						// the following should be correct
						// we might actually see a violated time sequence due to an original authors mistake
						// it may show on compute platforms that order in and out differently, due to interrupt level behavious, endianess or ehatever
						// maxBreak will be valid anyway, for expected behaviour for 80NNG and 78NNG this is always zero (also for Reset bit errors)
						if(!sequenceStarted)
						{
							if( buf[i] != 0)
							{
								sequenceStarted = true;
								lastSequence = buf[i];
							}
						}
						else
						{
							// The counter wraps from 0xffffffff to 0, and nothing else may follow
							// it.
							if(lastSequence == 0xffffffff)
							{
								if(buf[i] == 0)
								{
									lastSequence = buf[i];
								}
								else
								{
									LogError(i, buf);
								}
							}
							else if(buf[i] == 0)
							{
								errcounter ++;
							}
							else if(lastSequence + 1  == buf[i])  // all fine at this point
							{
								lastSequence ++;
							}
							else
							{
								LogError(i, buf);
							}
						}
					}
				}
      }
			return(errcounter == 0);
		}
		protected void LogError(int i, IWordMem buf)
		{
			errcounter ++;
			uint currentSequence = buf[i];
			// Unchecked wraparound turns a backward jump into a negative gap; MinValue is clamped,
			// since its absolute value would overflow.
			int brk = (int)(unchecked(currentSequence - lastSequence)) - 1;
			int brk0 = brk == Int32.MinValue ? Int32.MaxValue : Math.Abs(brk);
			maxBreak = Math.Max(brk0, Math.Abs(maxBreak));
			lost +=  (uint) brk0;
			
			// Only the first 99 errors are recorded, filling rows 0 to 98 of the 100-row table.
			if(errcounter < 100)
			{
				Breaks[errcounter -1,0] = (long)m_read + i;
				Breaks[errcounter -1,1] = currentSequence;
				Breaks[errcounter -1,2] = lastSequence + 1;
				Breaks[errcounter -1,3] = brk;
			}
			// Resyncs to the value actually seen, so one dropped run counts as a single break.
			lastSequence = currentSequence;
		}

		public override void PrintStatistics(TextWriter _log)
		{
			_log.WriteLine(string.Format("\tSequentialAnalyzer: Total data {0} sequence breaks {1} zeroQuads: {2} Max break {3} Lost {4} last {5}",m_read,errcounter, ZeroQuadCounter, maxBreak, lost, lastSequence));
			if(errcounter != 0)
				for(int i = 0; i <  Math.Min(errcounter, 10); i++)
					_log.WriteLine("Addr: {0:X} Encountered {1:X} Expected  {2:X} Delta {3} Delta/128 {4}", Breaks[i,0], Breaks[i,1], Breaks[i,2], Breaks[i,3], Breaks[i,3] / 128);
			_log.Flush();
		}

	}
}
