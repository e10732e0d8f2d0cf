using System;
using System.IO;
using melvania;
using melvania.lib.Gen;
using Rf=System.Runtime.InteropServices;
using norlania.lib.math;

namespace melvania.processing.pslib
{
	//Reads Sections of version C6(and C5due to legacy) into an SectData structure
	internal class PSReadSectV12 : PSReadSect
	{
		const int LCPT=3;
		const int LCENC=2;
		const int LCTILT=4;
		const int MAX_NENC=4;

		//Local Parameters
		int m_wl;							//Window length in VStep
		int m_npt;							//Number of Points
		int m_nf;							//Number of Captured Fibers
		int m_nenc;							//Number of Captured Encoders (NPan*NMirr)
		int m_lpt;                          //Length of a point in ints (NF*Lfr)
		int m_lFr;                          //0 for simple count, 2 or 4 otherwise
		int m_nch;							//Number of Captured Channels
		int[] m_ChMap;						//m_ChMap[x] is the position of the x_th channel in the point
		int[] m_ChInfo;						//pack of UBase, SReal and SImag for up to NCh channels
		int[] m_rawPoint;					//Last raw unpacked point
		int[] m_ordPoint;					//ordered point read to the 1,0-3,2-6... order
		int m_cpts;							//Count of Captured Points in this Section
		int[] m_pts;						//Captured Points
		int[] m_np;							//NPulses for each encoder
		int[] m_dp;							//Default value for azimuths
		int[][] m_enc;						//Captured Encoder Readings
		int[] m_cenc;						//Counter for the just captured encoder readings
		int m_ctilt;						//Captured tilt data count	
		int[] m_tilt;						//Logged tilt data

		double[] m_statHF;					//Statistics for HF point calculation
		int m_vstep=397682;
		//Constructor to alloc static data
		internal PSReadSectV12()
		{
			// Holds triples (time, start int, point count) per pack and grows through ReallocPts.
			m_pts=new int[7680];
			m_np=new int[MAX_NENC];
			m_dp=new int[MAX_NENC];
			m_enc=new int[MAX_NENC][];
			for(int i=0;i<MAX_NENC;i++)
				m_enc[i]=new int[2048];
			m_cenc=new int[MAX_NENC];
			m_tilt=new int[1024];
			m_wl=m_npt=m_nf=m_lpt=0;
			m_lFr=2;
			m_statHF=new double[7];
		}

		//Set Parameters from classdata before translating
		internal override void SetReadParams(int _vstep,int _apan,int _amirr,int _LFr)
		{
			m_vstep=_vstep;
            // Even encoders take the mirror default and odd ones the pan default.
            m_dp[0] = m_dp[2] = _amirr;
            m_dp[1] = m_dp[3] = _apan;
			m_lFr=_LFr;
		}
	
		//Firstly, Read data before unpacking!
		internal override void Unpack(byte[] _sect, int _len, SectData _data,bool _checkAngles)
		{
			ReadMap(_sect,_len);				//Read the map
			_data.SetPointProperty(
				m_nf,m_nenc,m_wl,m_lFr);		//Set the point property(+Allocate memory)
			// LPt comes from SetPointProperty rather than nf*lFr, so that pts offsets and LostTime
			// match the allocated layout.
			m_lpt=_data.LPt;	//Write back value to allow correct calc of LostTime

			_data.NPts=m_npt;

			var i=0;
			// With no points, the map is not allocated and TStart is left unchanged.
			if(m_npt==0)
				return;
			_data.AllocMap(m_cpts);
			_data.TStart=m_pts[0];
			var pts=_data.AllocPts(m_npt);
			var map=_data.Map;
			_data.LMap=m_cpts;

			//Precalc encoder points based on interpolation			
			for(var j=0;j<MAX_NENC;++j)
			{
				// Beyond the known readings, even encoders advance by vstep/wl per time unit; odd
				// encoders are held constant.
				var rvstep=(j % 2)==0 ? (double)m_vstep/m_wl : 0;
				var enc=m_enc[j];
				var ccenc=m_cenc[j];
				if(ccenc!=0)
				{					
					var k1=enc[0];
					var v1=enc[1];					
					var k2=1;
					var incr=rvstep;
					// Inclusive bound: the closing entry that ReadMap appends after the last pack
					// also gets encoder values.
					for(i=0;i<=m_cpts;++i)
					{
						var tk=m_pts[i*LCPT];
						// Comparing by difference stays correct when the time counter wraps around
						// int.
						while(tk-k1>0)
						{
							if(k2==ccenc) 
							{
								incr=rvstep;
								break;	//do not interpolate with the first point
							}
							var k1t=enc[2*k2];
							var v1t=enc[2*k2+1];
							++k2;
							// Readings with the same time are skipped, so the slope never divides
							// by zero.
							if(k1t==k1)
								continue;
							incr=(double)(v1t-v1)/(k1t-k1);
							k1=k1t;v1=v1t;
						} //while(k<TK)
						// Times before the first reading extrapolate backwards from it at the
						// rvstep slope.
						map[i*6+2+j]=(int)(long)(v1+incr*(tk-k1));
					} 
				} 
			}

			var iCurPoint=0;
			for(var j=0;j<m_cpts;++j)
			{
				var start=m_pts[3*j+1];
				var npt=m_pts[3*j+2];

				UnpackPoints(_sect,start,pts,iCurPoint*m_lpt);
				map[j*6+0]=start;
				map[j*6+1]=npt;
				iCurPoint+=npt;
			} // for(j<cpts)

			var last=3*m_cpts;	//list with the last point
			// Time not covered by unpacked points: start 1000, end 5000 and 30 points at wl 100
			// give 1000.
			_data.LostTime=m_pts[last]-_data.TStart-iCurPoint*m_wl;

			//Tilt Unpack 
			_data.LExtra=0;
			for(var ti=0;ti<m_ctilt;++ti)
			{
				_data.AppendExtra(7);
				var dbuf=_data.Extra;
				var idx=_data.LExtra;
				dbuf[idx]=7;								//command code
				dbuf[idx+1]=341;							//SC+NUM
				int Pt=m_tilt[4*ti];
				int ptk,ptdt;
				// Tilt time becomes a pack index and an offset from that pack's start.
				FindTimeInPts(Pt,out ptk,out ptdt);
				dbuf[idx+2]=ptk;							//Point where it occured
				dbuf[idx+3]=ptdt;
				dbuf[idx+4]=m_tilt[4*ti+1];					//3*32*32 angles in seconds sin,cos and sin2cos2+1
				dbuf[idx+5]=m_tilt[4*ti+2];					
				dbuf[idx+6]=m_tilt[4*ti+3];					
				_data.LExtra=idx+7;
			} //for
		}

		//Find in what point is tilt and how far it is from it
		void FindTimeInPts(int _T,out int _pt,out int _dt)
		{
			_pt=_dt=0;
			if(m_cpts==0) return;
			// Times before the first pack map to pack 0 with offset 0; the last pack takes all
			// later times.
			if(_T-m_pts[0]<0) return;
			for(int i=0; i<m_cpts; i++)
			{
				if( i==m_cpts-1 || _T-m_pts[LCPT*(i+1)]<0 )
				{
					int dt=_T-m_pts[LCPT*i];
					_pt=i; _dt=dt;
					return;
				}
			}
		}

		//Access the stat data
		internal double[] HFStat { get {return m_statHF;} }

		//Private: Read map, Set cpts,npt,rpt and cenc
		unsafe void ReadMap(byte[] _sect,int _len)
		{
			if(_sect==null || _len<8 || _len>_sect.Length)
				throw new Exception(string.Format(
					"Wrong section length in C5/C6 Stream: len={0}",_len));
			fixed (byte* _debytes=_sect)
			{
			 int* _deints=(int*)_debytes;
			
			 //Check Header
			 if(*_deints!=1 || 
				(_deints[1] % 4)!=0 || 
				_deints[1]<28 || _deints[1]>256 ||
				_deints[1]+8>_len)
				throw new Exception(string.Format(
					"Unsupported header format in C5/C6 Stream: tag={0}, len={1}",
					*_deints,_deints[1]));

			 // Header length in ints, counting the tag and len words, so len 28 gives 9.
			 int _hlen=(_deints[1]/4) +2;
			 //Clear the counters
			 m_npt=0; m_nf=_deints[3]; m_wl=(_deints[5])<<1; m_nenc=_deints[4];
			 // The layout is seven fixed ints, three per encoder (pulses first), then ctype, linf
			 // and linf info ints. This must end exactly at _hlen, as checked at 608.
			 if(m_nenc<0 || m_nenc>MAX_NENC || 7+3*m_nenc+2>_hlen)
				throw new Exception(string.Format(
					"Wrong header length in C5/C6 Stream: tag={0}, len={1}, NEnc={2}",
					*_deints,_deints[1],m_nenc));
			 for(int i=0; i<m_nenc; m_np[i]=_deints[i+7],i++);
			 int _fdp=7+3*m_nenc;
			 int _linf=_deints[_fdp+1];
			 if(_linf<3 || _fdp+_linf+2!=_hlen)
				throw new Exception(string.Format(
					"Wrong header length in C5/C6 Stream: tag={0}, len={1}, NEnc={2}, LInf={3}",
					*_deints,_deints[1],m_nenc,_linf));
			 SetChannelInfo(_deints[6],_deints[_fdp],_linf,_deints+_fdp+2);
			 ResetCounters();

			 //Check all data
			 int _e4=_len/4;
			 int j=_hlen;
			 while(j<_e4-2)
			 {
				 int* isect=_deints+j;
				 // Only negative words start a block; other words are stepped over one at a time.
				 int tag=*isect;	if(tag>=0) { j++; continue; }

				 // Bits 16-23 give the block type and bits 24-30 the block length in ints, tag
				 // included.
				 int ttag=(byte)(tag>>16);
				 int cbytes=((tag>>24) & 0x7f);//tag with property removed

				 //Check for compressed and incomplete data in the buffer
				 if(cbytes<1) break;
				 j+=cbytes;
				 // A block running past the buffer end stops the scan, leaving earlier blocks
				 // counted.
				 if(j>_e4) break; //break read - incomplete data
				 // The block's last int is its time.
				 int Pt=isect[cbytes-1]<<1;
				 //Process packs
				 if(ttag>=128) 
				 {
					 int npts=CalcNP(_sect,j-cbytes);
                     int ipl = m_cpts * LCPT;
					 if(ipl==m_pts.Length) ReallocPts();
					 m_pts[ipl]=Pt; m_pts[ipl+1]=j-cbytes; m_pts[ipl+2]=npts;
					 m_npt+=npts;
					 m_cpts++;
				 }
				 //Process Encoder data
				 else 
                     if (ttag<MAX_NENC || 
						 ttag>=64 && ttag<64+MAX_NENC)
					 {
						 if(cbytes<2) continue;
						 if(ttag==0 && (isect[1]&0xffffff)==0) 
							 continue;	//Empty azimuth pulse - just ignore. 
						 ttag&=0x0f;
						 var idx=m_cenc[ttag]*LCENC;
						 if(idx==m_enc[ttag].Length) ReallocEnc(ttag);

						 var ii=m_enc[ttag];
						 ii[idx]=Pt;
						 // The low 24 bits are taken as signed and scaled to a fraction of 2^32 of
						 // the pulse count, so half the pulses give 2^31.
						 ii[idx+1]=(int)(((long)(isect[1]<<8)<<24)/m_np[ttag%m_nenc])+m_dp[ttag];
						 m_cenc[ttag]+=1;
					 }
					 //Process tilt Data
					 else if(ttag==80 && cbytes>=5)
					 {
						 var Ttag=m_ctilt*LCTILT;
						 if(Ttag==m_tilt.Length) ReallocTilt();
						 m_tilt[Ttag]=Pt;
						 // Shifting left then right sign-extends the low 24 bits, so 0xFFFFFF
						 // becomes -1.
						 m_tilt[Ttag+1]=((isect[2]<<8)>>8);
						 m_tilt[Ttag+2]=((isect[4]<<8)>>8);
						 m_tilt[Ttag+3]=0;
						 m_ctilt++;
					 } else
					 if(ttag==85 && cbytes>=7)
					 {
						 int extmask=isect[1]>>24;
						 if(extmask==1)
						 {
							 var setIndex=m_ctilt*LCTILT;
							 if(setIndex==m_tilt.Length) ReallocTilt();
							 m_tilt[setIndex]=Pt;
							 // Adding 2^23 first turns offset binary into signed: 0x800000 gives 0
							 // and 0 gives -8388608.
							 m_tilt[setIndex+1]=((isect[4]+(1<<23))<<8)>>8;
							 m_tilt[setIndex+2]=((isect[6]+(1<<23))<<8)>>8;
							 // '-' binds tighter than '&', so this keeps the low 15 bits.
							 m_tilt[setIndex+3]=isect[3]&  (1<<15)-1;
							 m_ctilt+=1;
						 }
					 }
					 //Do not process other info codes
			 } //for(j<e4)
			 //Fill the remaining points in first pts buffer with current Point
             if (m_cpts != 0)
			 {
                 int cl_index = m_cpts * LCPT;
				 if(cl_index==m_pts.Length) ReallocPts();
				 // The closing entry is the last pack's time plus wl per point; the encoder
				 // precalc and LostTime use it as the end time.
				 m_pts[cl_index]=m_pts[cl_index-LCPT]+m_wl*m_pts[cl_index-LCPT+2];
			 }
			}
		}

		//Set channel info arrays according to the channel map
        unsafe void SetChannelInfo(int fmask, int ctype, int linf, int* chinf)
        {
			int sidx=0;
			int ItU=-4,QtU=-4,ItD=-4,QtD=-4,RtD=-4;

			switch(ctype)
			{
			case 0x00:
			case 0x04:
			// Each enabled group takes 4 slots. Missing groups stay at -4, so their map entries
			// are negative and skipped when remapping.
			case 0x05: 	//UPD|UPU poinst - any rotate mode; remap V,H
				m_nch=8;
				if((fmask&0x01)!=0) {ItU=sidx;sidx+=4;}
				if((fmask&0x04)!=0) {QtU=sidx;sidx+=4;}
				if((fmask&0x02)!=0) {RtD=sidx;sidx+=4;}
				m_ChMap=new[]{ RtD+1,ItU+1,QtU+1,RtD+3,
						       RtD,		ItU,  QtU,  RtD+2};
				// These are indexes into chinf and are replaced by the values below; linf of at
				// least 3 keeps indexes 0..2 in range.
				m_ChInfo=new[]{0,2,2,1,0,2,2,1};
			break;
			case 0x07:	//U and D points - until C6
				m_nch=10;
				if((fmask&0x01)!=0) {ItU=sidx;sidx+=4;}
				if((fmask&0x04)!=0) {QtU=sidx;sidx+=4;}
				if((fmask&0x08)!=0) {ItD=sidx;sidx+=4;}
				if((fmask&0x02)!=0) {QtD=sidx;sidx+=4;}
				m_ChMap=new[]{ QtD+1,ItU+1,QtU+1,ItD+1,
							   QtD+3,QtD,  ItU,  QtU,  ItD,  QtD+2};
				m_ChInfo=new[]{0,2,2,2,1,0,2,2,2,1 };
			break;
			default:
				throw new Exception("Unsupported CType "+ctype);
			}
			//Read the channel info
			for(int i=0;i<m_nch;i++) m_ChInfo[i]=chinf[m_ChInfo[i]];

			//Alloc buffers
			m_rawPoint=new int[m_nch];
			m_ordPoint=new int[sidx];
			// Even slots are preset so that slots with no channel mapped to them hold a fixed
			// value instead of 0.
			for (int i=0;i<sidx;i+=2)
				m_ordPoint[i]=0x27100000;
		}

		//Private counter functions
		void ResetCounters()
		{
			m_cpts=m_ctilt=0;
			for(int i=0;i<MAX_NENC;i++) m_cenc[i]=0;
		}

		void ReallocTilt()
		{
			// Grows by half, so 256 full tilt records give room for 384.
			int [] data=new int[m_ctilt*3/2*LCTILT];
 			System.Buffer.BlockCopy(m_tilt, 0, data, 0, m_ctilt*LCTILT*sizeof(int));
			m_tilt=data;
		}

		void ReallocEnc(int id)
		{
			var data=new int[m_cenc[id]*3/2*LCENC];
 			System.Buffer.BlockCopy(m_enc[id],0,data,0,m_cenc[id]*LCENC*4);
			m_enc[id]=data;
		}
		
		void ReallocPts()
		{
			var data=new int[m_cpts*3/2*LCPT];
 			System.Buffer.BlockCopy(m_pts, 0, data, 0, m_cpts*LCPT*sizeof(int));
			m_pts=data;
		}

		//Calc Number of points before unpacking
		public unsafe int CalcNP(byte[] _sect,int _start)
		{
			fixed(byte* _debytes=_sect)
			{
              int* _bcode = (int*)_debytes + _start, _cbcode = _bcode++;
              int cnt = 0, k = (*_cbcode >> 24 & 0x7f) - 3, j = 0;
              while (k > 0)
			  {	//Number of points
                for (int i = 0; i < m_nch; i++)
				{	j += (byte)(m_ChInfo[i] >> 8 * (3 - (*_bcode >> j & 1))) + 1;
                    if (j >= 31)
					{ j -= 31; k--; _bcode++; } }
				cnt++; 
			  }	//while
              return cnt;
			}
		}	//CalcNP

        public unsafe int UnpackPoints(byte[] _sect, int _pstart, int[] _buf, int _idx)
        {	//No Fiber info, just calc
			// With no fiber slots, points are only counted.
			if(m_lFr==0) return CalcNP(_sect,_pstart);
			fixed(byte* _sbytes=_sect)
			{
              int* _bcode = (int*)_sbytes + _pstart;
              int hdr = *_bcode++;
				
			  int cnt=0;
              int k = (hdr >> 24 & 0x7f) - 3;
              int cur = *_bcode++;			//Current code word
              int j = 31;					//Bits left in the current word
              while (k > 0)
			  {
                for (int i = 0; i < m_nch; i++)
				{	
                  int inf=m_ChInfo[i];
                  int cti=cur & 1;

				  //Take the length of the value
                  int cl=(byte)(cti==0 ? inf>>24 : inf>>16)+1, sv=0;
				  //Can read entirely from this int
				  if(cl<=j) { sv=cur & (1<<cl)-1; cur>>=cl; j-=cl; } 
                    //Cant read entirely from the integer, 
				  else { sv=cur & (1<<j)-1; int cl2=cl-j; cur=*_bcode++; k--;
					sv|=(cur & (1<<cl2)-1)<<j; cur>>=cl2; j=31-cl2;}

					if(j==0) { cur=*_bcode++; j=31; k--; } //If count reached 0 - move to the next int

				cl=32-cl;
				// Moves the top bit of the field to bit 31 and shifts back arithmetically,
				// dropping the selector bit: 5-bit 0b10110 gives -5.
				sv=(sv<<cl)>>(cl+1);	//Sign adjust
				
				//Current point according to bit & _CurPoint (current channel) 
				if(cti==0) sv+=m_rawPoint[i];
				m_rawPoint[i]=sv;
				
				//Extend to 24 bit and Move to the correct position
                int k1 = 32 - (byte)(inf >> 16), k2 = (byte)(inf >> 8), r = (byte)inf;
				//Remap
                int map=m_ChMap[i];
                // Sign-extends to the byte-2 width, expands by the byte-1 width and shifts left by
                // byte 0.
                if (map >= 0) m_ordPoint[map] = UCvt(sv<<k1>>k1, k2) << r;
				}
				//Process data currently in buffer for each fiber
				for(int i=0;i<m_nf;++i)
				{	int s=(m_ordPoint[4*i+1]);
					int t=(m_ordPoint[4*i+0]);
					int xn=(m_ordPoint[4*i+2]);
					int xd=(m_ordPoint[4*i+3]);
                    int k1 = t, r = s;
					// Rotates (t,s) by the direction (xn,xd). With xd=0 and xn>=0 the pair passes
					// through unchanged.
					if(xd!=0 || xn<0)
					{
					  var cv=Math.Sqrt((double)xn*xn+(double)xd*xd);
					  k1=(int)(((double)t*xn+(double)s*xd)/cv);
					  r =(int)(((double)s*xn-(double)t*xd)/cv);
					  //Save stat
					  if(m_statHF[6]==0)
					  {  m_statHF[1]=m_statHF[2]=xn; m_statHF[4]=m_statHF[5]=xd; }
					  else
					  {
						m_statHF[1]=Math.Min(m_statHF[1],xn); m_statHF[2]=Math.Max(m_statHF[2],xn);
						m_statHF[4]=Math.Min(m_statHF[4],xd); m_statHF[5]=Math.Max(m_statHF[5],xd);
					  }
					  m_statHF[0]+=xn;	m_statHF[3]+=xd; m_statHF[6]++;
					}	//w!=0
					_buf[_idx+m_lFr*i]=k1;
					_buf[_idx+m_lFr*i+1]=r;
					if(m_lFr>2) 
					{
						_buf[_idx+m_lFr*i+2]=xn;
						_buf[_idx+m_lFr*i+3]=xd;
					}
				}	//i(Fibers)
					_idx+=m_lpt;
					cnt++;
			 }	//while(k>0)
          return cnt;
			}
		}

		private int UCvt(int c,int bm)
		{	if(bm==0) return c;
			// Negative values are handled by one's complement. Values below 2^(bm+1) pass through;
			// above that the top bits act as an exponent, so bm=4 and c=40 give 49.
			int xor= c<0 ? -1 : 0; c^=xor;		//negative to positive
			var dt=1<<bm;			
			if(c<(dt<<1)) return c ^ xor;		//Positive value in lower range
			else
			{	var ct=c>>bm; //count
				return ((((c & (dt-1))|dt)<<1)+1) <<(ct-2) ^ xor;
			}
		}
	}
}
