/*
 * Packs scan points into a caller-supplied byte buffer as one section: an 80-byte header of 20
 * ints, then bit-packed convolution blocks and 12-byte encoder entries. The caller calls
 * InitBuffer, then StartSection, then for each record AddTime, AddConvolution for channels 0..nc-1
 * and AddEncoder, polling IsFull, and finally CloseSection, which flushes the pending block and
 * patches the length and point count into the header. Each convolution value goes through Cvt.
 * TrySaveShort stores it as a short delta from the previous point when it fits, and SaveFull
 * stores it whole otherwise. Both feed the shared m_val/m_shift bit accumulator, which spills
 * 31-bit words into m_ConvBuf.
 */
using System;

namespace melvania.sc.ScanStreaming
{
	public unsafe class C4toC5Compressor : IBY71Processor
	{
        private const int MaxNConv = 4;
        private const int MaxNAngle = 32;
        /// <summary>
        /// Minimum spacing, in AddEncoder's time units, between two stored readings of the same
        /// encoder after the first.
        /// </summary>
        private const int MinTSave = 4096;
        /// <summary>
        /// Marks header angle slots that no reading has filled yet; AddEncoder tests for it.
        /// </summary>
        private const int NOANGLE = unchecked((int)0x80000000);
        private unsafe byte* m_outptr;
        /// <summary>
        /// Byte offset of the next write into m_outptr.
        /// </summary>
        private int m_outpos;
        private int m_outlen;
        private int m_NConv;
        private int m_NEnc;
        private int[] m_ConvBuf;
        private int[] m_LastPoint;
        private int[] m_CurPoint;
        private int m_NCh = 2 * MaxNConv;
        private int m_NPts;
        /// <summary>
        /// Number of 31-bit words held in m_ConvBuf for the block being built.
        /// </summary>
        private int m_pConvBuf;
        /// <summary>
        /// m_val gathers bits and m_shift counts how many of its low bits are in use; a full 31-bit
        /// word moves to m_ConvBuf.
        /// </summary>
        private int m_shift;
        private int m_val;
        /// <summary>
        /// Points in the current block; CloseConv puts it in bits 16-23 of the block header.
        /// </summary>
        private int m_pc;
        private bool m_firstPoint;
        private int m_LastTime;
        /// <summary>
        /// Four packed byte fields, read as: bits 24-31 the short-delta width, bits 16-23 the full
        /// width, bits 8-15 Cvt's step exponent and bits 0-7 Cvt's pre-shift.
        /// </summary>
        private const int wB = 7 << 24 | 15 << 16 | 12 << 8 | 16;
        private const int wS = 9 << 24 | 16 << 16 | 12 << 8 | 14;
        private int[] m_tAng;
        private int[] m_nPulse;
        private int[] m_mapConv;
        private int m_curTime;
        /// <summary>
        /// Byte offset 16, header int 4, which CloseSection fills with m_NPts.
        /// </summary>
        private int m_CounterPlace;
        /// <summary>
        /// Byte offset 44, header int 11: two ints per encoder for ints 11..14, and header int 15
        /// at +16 for SetSectionType.
        /// </summary>
        private int m_AnglesPlace;

        public C4toC5Compressor() {
            // 127 words leave room for the 120-word close threshold. At 119 words, a point of
            // eight 17-bit full values adds at most 5 words, and the close adds 2 more, for 126.
            m_ConvBuf = new int[127];
            m_LastPoint = new int[m_NCh];
            // Index 8 receives values that m_mapConv routes there. The save loop covers only
            // 0..m_NCh-1, so those values are never written.
            m_CurPoint = new int[m_NCh + 1];
            m_mapConv = new int[16];
            m_tAng = new int[2];
            m_nPulse = new int[2];
        }
        public unsafe void InitBuffer(byte* buf, int buflen) {
			m_outptr=buf;	m_outlen=buflen;
			m_outpos=0;
		}
		public bool IsFull() {
			// Reserves four bytes for each pending block word plus a 256-byte margin. It is only
			// an estimate of what the next point and a close can add.
			return m_outpos+m_pConvBuf*4+256>=m_outlen;
		}
		public unsafe void StartSection(int rType,int nc,int ne,int npMirror,int npPan, int lPoint) {
			m_NConv=nc;		m_NEnc=ne;	m_NPts=0;
			int angHeader=0;
			// The map sends sx, sy, bx and by of channel ch to slots 4*ch..4*ch+3. For nc=3 it is
			// 0:{5,1,8,8}, 1:{6,2,8,8}, 2:{4,0,7,3}, so only the last channel's broad values land
			// in slots 7 and 3, the wB slots. Values for any other nc leave the previous map in
			// place.
			switch(m_NConv) {
				case 1:
                    angHeader = 2;
                    m_mapConv[0] = 4;
                    m_mapConv[1] = 0;
                    m_mapConv[2] = 7;
                    m_mapConv[3] = 3;
					break;
				case 2:
					angHeader=3;
					m_mapConv[0]=5; m_mapConv[1]=1;
                    m_mapConv[2] =8; m_mapConv[3]=8;
					m_mapConv[4]=4; m_mapConv[5]=0;
                    m_mapConv[6] =7; m_mapConv[7]=3;
					break;
				case 3:
					angHeader=7;
					m_mapConv[0]=5; m_mapConv[1]=1;
					m_mapConv[2]=8; m_mapConv[3]=8;
					m_mapConv[4]=6; m_mapConv[5]=2;
					m_mapConv[6]=8; m_mapConv[7]=8;
					m_mapConv[8]=4; m_mapConv[9]=0;
					m_mapConv[10] = 7;m_mapConv[11] = 3;
					break;
			}
			int* intptr=(int*)m_outptr;
			m_outpos=0;
			intptr[0]=rType;
			// Placeholder; CloseSection writes the section length here.
			intptr[1]=0;
			intptr[2]=1;
			intptr[3]=64;
			// Placeholder; CloseSection writes the point count here through m_CounterPlace.
			intptr[4]=0;
			intptr[5]=nc;
			intptr[6]=ne;
			intptr[7]=lPoint;
			intptr[8]=angHeader;
			intptr[9]=npMirror;
			intptr[10]=npPan;
			for(int i=0;i<4;i++) intptr[11+i]=NOANGLE;
			intptr[15]=0;	// channel type: four channels (MFC5SectReader)
			intptr[16]=3;	// compressorConstants
			intptr[17]=wS;	// short convolution
			intptr[18]=wB;	// "broad" convolution
			intptr[19]=wS;	// encoders
			m_AnglesPlace=44;
			// Data starts right after the 20-int header.
			m_outpos=80;
			m_CounterPlace=16;	// 4<<2
			m_nPulse[0]=npMirror; 
            m_nPulse[1]=npPan;
            InitConv();
		}
		public unsafe int CloseSection() {
			CloseConv();
			*((int*)m_outptr+1)=m_outpos-8;
			*((int*)(m_outptr+m_CounterPlace))=m_NPts;
			return m_outpos;
		}

		private void InitConv() {
			m_firstPoint = true;
			m_pConvBuf = 0;
			m_shift = 0;
			m_val = 0;
			m_pc = 0;
		}

		private unsafe void CloseConv() {
			// With no point since InitConv there is no block to write.
			if (m_firstPoint) return;
			if(m_shift>0)
				m_ConvBuf[m_pConvBuf++]=m_val;
			// m_LastTime is the time of the block's first point, because AddTime sets it only
			// while m_firstPoint is true.
			m_ConvBuf[m_pConvBuf++]=m_LastTime;
		
			int sum=0,i;
			for(i=0;i<m_pConvBuf;i++)
				sum+=m_ConvBuf[i]+(m_ConvBuf[i]>>16);
			const int hdrConst=unchecked((int)0x80800000);
			// Bits 24-30 hold the word count including the header, at most 127. Bits 16-23 hold
			// m_pc, and bits 0-15 the checksum.
			int hdr=hdrConst+(m_pc<<16)+((m_pConvBuf+1)<<24)+(sum&0xffff);
			*((int*)(m_outptr+m_outpos))=hdr;
			for(i=0;i<m_pConvBuf;i++)
				((int*)(m_outptr+m_outpos))[i+1]=m_ConvBuf[i];
			m_outpos+=4*(m_pConvBuf+1);
			// The next point starts a new block and is written in full.
			InitConv();
		}

		public void AddTime(int time) {
			m_curTime=time;
			if(m_firstPoint) m_LastTime=time;
		}

		public void AddConvolution(int ch,int _sx,int _sy,int _bx,int _by) {
			// Values are doubled before Cvt and stored in the slot the map picks for this channel.
			m_CurPoint[m_mapConv[4*ch+0]]=Cvt(_sx*2,wS);
			m_CurPoint[m_mapConv[4*ch+1]]=Cvt(_sy*2,wS);
			m_CurPoint[m_mapConv[4*ch+2]]=Cvt(_bx*2,wB);
			m_CurPoint[m_mapConv[4*ch+3]]=Cvt(_by*2,wB);
			// Encoding waits for the highest channel, so channels must arrive in order with
			// m_NConv-1 last. Slots this section's map never fills keep their earlier values and
			// are still written.
			if(ch==m_NConv-1) {
				for(int t=0;t<m_NCh;t++) {
					int par=(t&3)==3? wB:wS; // broad for unsharp, otherwise sharp
					// The first point of a block is always stored in full, because there is no
					// previous point to take a delta from.
					bool done = !m_firstPoint;
					int melvania=par>>24;
					int bf=(par>>16)&0xff;
					if(done) 
						done = TrySaveShort(m_CurPoint[t]-m_LastPoint[t],bf,melvania);
					// some not so short, or not first point
					if(!done) 
						SaveFull(m_CurPoint[t]*2+1,bf+1);
					m_LastPoint[t]=m_CurPoint[t];
				}
				m_firstPoint=false;	m_NPts++;
				m_pc++;
				// Closing at 120 words keeps m_ConvBuf within its 127 entries.
				if(m_pConvBuf>=120)
					CloseConv();
				for(int t=0;t<m_NCh;t++)
					m_LastPoint[t]=m_CurPoint[t];
			}
		}

		public void AddEmptyConvolution(int ch) {
			AddConvolution(ch,0,0,0,0);
		}

		public void AddTilt(int tilt0,int tilt1) {
		}

		private int Cvt(int r,int wrd) { // cvt to float
			// For wS and wB, step is 1<<12 = 4096 and rng is 8192.
			int step=1<<((wrd>>8)&0xff);
			if (step==1) // float,full
				return r;
			int sg=(r<0)? -1:0;
			// XOR with -1 gives the magnitude in ones' complement, and the final XOR restores the
			// sign.
			r^=sg;
            r>>=(wrd&0xff);

            int rng=step<<1;
			int shift=0;
			// Halves the mantissa until it is below rng, adding step per halving. For wS with r =
			// 1<<28: after >>14 it is 16384, after two halvings 4096, and the result is 4096 +
			// 8192 = 12288.
			while(r>=rng) {r>>=1; shift+=step;}
			return (r+shift)^sg;
		}
		
		private bool TrySaveShort(int v,int bf,int melvania) {
			// This assignment is not read later in the method; melvania alone sets the width.
			bf=MaxNAngle-bf; // from nb to bits per value if all 1's
			// The delta fits in melvania bits only if everything above bit melvania-1 is pure sign,
			// that is 0 or -1.
			int hb=v>>(melvania-1);	// upper signed part 0 or -1
			if (hb!=0 && hb!=-1) // nonzero
				return false;
			// Low bit 0 marks a delta. For wS (width 9), a delta of 200 passes the check (200>>8
			// == 0) and is stored as 400 in 10 bits; a delta of 300 fails and is saved in full.
			SaveFull(v*2,melvania+1);
			return true;
		}

		private void SaveFull(int v,int nb) {
			// Masking keeps a negative value's two's-complement bits within nb.
			v&=((1<<nb)-1);
			m_val|=(v<<m_shift); m_shift+=nb;
			// Example: with m_shift 25 and nb 10, 31 bits go out and m_shift becomes 4. m_val then
			// takes v>>6, the 4 high bits of v that did not fit.
			if(m_shift>=31) {
				m_ConvBuf[m_pConvBuf++]=(m_val&0x7fffffff);
				m_shift-=31; m_val=v>>(nb-m_shift);
			}
		}

		public unsafe void AddEncoder(int ch,int tim,int val) {
			// The reading's time: the record's time less the reading's offset in the record, masked
			// to 31 bits, so wraparound stays positive.
			int t_p=(m_curTime-tim)&0x7fffffff;
			int v_p=val&((1<<24)-1);	// 24 bits (angular_routine)
			if(v_p==0) return;	// need at least one pulse in block! 
			// The header holds two ints per encoder: offs[0] is the first stored value and offs[1]
			// the running value.
			int* offs=(int*)(m_outptr+m_AnglesPlace+ch*8);
			if(offs[0]==NOANGLE) {
				offs[0]=offs[1]=v_p;
			} else {
				int dt=2*(t_p-m_tAng[ch]);
				// Both sides are doubled, so this drops readings less than MinTSave after the last
				// stored one.
				if (dt<2*MinTSave) return; // nothing enough to compress
				int rpulse=m_nPulse[ch];
				// Rounds the change to whole multiples of the per-turn pulse count. With rpulse
				// 100000, offs[1] 150000 and v_p 40000, 1.1 rounds to 1, so offs[1] becomes
				// 140000.
				int n_pulses=(int)Math.Round((double)(offs[1]-v_p)/rpulse);
				offs[1]=v_p+n_pulses*rpulse;
			}
			// Updated only when an entry is written, so dt is measured from the last stored
			// reading.
			m_tAng[ch]=t_p;
			int hdr=t_p+(t_p>>16)+v_p+(v_p>>16);
			// The low 16 bits are a checksum of time and value plus their upper halves; the
			// encoder number is added at bit 16.
			hdr=(hdr&0xffff)+unchecked((int)0x83400000)+(ch<<16);
			*((int*)(m_outptr+m_outpos))=hdr;
			*((int*)(m_outptr+m_outpos+4))=v_p;
			*((int*)(m_outptr+m_outpos+8))=t_p;
			m_outpos+=12;
		}

		public void AddEmptyEncoder(int ch) {
		}

		public unsafe void SetSectionType(int tp) {
			*((int*)(m_outptr + m_AnglesPlace + 16)) = tp;
		}

		static void Example() {
            const bool virt = true;
            byte* outbuf=null;
			int outsize=0;
			int NConv=2;
			int NEnc=2;
			int reclen=1104;
			int numpulMirror=100000;
			int numpulPan=100000;
			int lPoint=0;

			bool haveconv=true;
            int* convbuf=null;
			bool haveencoder=true;
            int encval = 0;
            int enctime = 0;
			int time=0;

			BY71Compressor enc=new BY71Compressor(virt);
			for(;;) {
				enc.InitBuffer(outbuf,outsize);
				enc.StartSection(reclen,NConv,NEnc,numpulMirror,numpulPan,400);
				while(!enc.IsFull()) {
					enc.AddTime(time);
					for(int cc=0;cc<NConv;cc++) {
						if(haveconv)
							enc.AddConvolution(cc,convbuf[3],convbuf[2],convbuf[1],convbuf[0]);
						else
							enc.AddEmptyConvolution(cc);
					}
					for(int ee=0;ee<NEnc;ee++) {
						if(haveencoder)
							enc.AddEncoder(ee,enctime,encval);
						else
							enc.AddEmptyEncoder(ee);
					}
				}
				enc.CloseSection();
			} // for
		}

        #region IBY71Processor Members


        /// <summary>
        /// The interface entry points always throw; data enters through AddTime, AddConvolution and
        /// AddEncoder instead.
        /// </summary>
        public void InitFormat(System.Collections.Generic.List<melvania.lib.StreamFormats.C5RecordV2Descriptor> mtype)
        {
            throw new NotSupportedException();
        }

        public unsafe void ProcessBuffer(uint* buf, int count)
        {
            throw new NotSupportedException();
        }

        #endregion

    }
}
