using System;
using System.IO;
using melvania;
using melvania.lib.Gen;
using Rf=System.Runtime.InteropServices;
using norlania.lib.math;

namespace melvania.processing.pslib
{
	//Reads Sections of the Aggregate stream into an SectData structure
	internal class PSReadSectV11 : PSReadSect
	{
		//Local Parameters
		int[] m_dp;							//Default value for azimuths
		int[] m_NPulses;					//NPulses for each encoder
		int m_WindowLength;					//Window length in VStep
		int m_NPt;							//Number of Points
		int m_NConv;						//Number of Captured Fibers
		int m_NEnc;							//Number of Captured Encoders (NPan*NMirr)
		int m_SType;						//~0-rotate; 2- TwoMirr
		int m_lFr;                          //0 for simple count, 2 or 4 otherwise
		int m_ptlen;						//Point length
		int[] m_pts;						//Captured Points
		int[] m_encv;						//Captured Encoder Readings
		int m_sectlen;						//Section Length given on init
		int m_ActPt;						//Counter for Actual read point
		//Archiving classes
		ReadD2 m_RTime;						//Star Time
		ReadPoints[] m_RPoints;				//Points for all fibers
		ReadAngles[] m_RAngles;				//All Angles (always two)
		int m_angtmask;
		int m_angtmask2;
		int m_vstep=397682;
		//Constructor to alloc static data
		internal PSReadSectV11()
		{
			m_pts=new int[600000]; 
			m_NPulses=new int[2]; m_dp=new int[2];
			m_WindowLength=360;	m_NPt=m_NConv=m_ptlen=0; m_NEnc=2;
		}

		//Set Parameters from classdata before translating
		internal override void SetReadParams(int _vstep,int _apan,int _amirr,int _lFr)
		{
			m_vstep=_vstep;
			m_dp[0]=_amirr;
			m_dp[1]=_apan;
			m_lFr=Math.Max(_lFr,2);
		}
	
		//Unpack Aggregate section into pts and map
		internal unsafe override void Unpack(byte[] _pts,int _len,
			SectData _data,bool _checkAngles)
		{
			// The section must hold at least the five header ints read next.
			if(_pts==null || _len<20 || _len>_pts.Length)
				throw new Exception(
					string.Format("Wrong section length in Aggregate Stream: len={0}",_len));
			m_sectlen=_len;
			int tag,len;
			fixed (byte* _bpts=_pts)
			{	
				int* _ipts=(int*)_bpts;
				//Check Header
				tag=_ipts[0]; len=_ipts[1];

				//Read Header
				m_NPt=_ipts[2]; m_NConv=_ipts[3];
				m_NEnc=_ipts[4];
			}
			bool ok=false;
			int conv_bits=64;

			fixed(byte*_bpts=_pts)	//Read sectionheader in fixed
			{ switch(tag)
				{	case 1:	ok=(len==32+4*m_NEnc); break;
					case 2: ok=(len==36+12*m_NEnc); break;
					case 3: ok=(len==40+12*m_NEnc); break;	//Win. conv_bits
					case 4: ok=(len==44+12*m_NEnc); break;	//Win && NPortCorr
				}
				// Bit data starts at byte len+8, so that offset must lie inside the section.
				if(!ok || m_NEnc<0 || len+8>m_sectlen) throw new Exception(
					string.Format("Unsupported header format in Aggregate Stream: tag={0}, len={1}",
									tag,len));		
			
				// Skip tag, len, NPt, NConv and NEnc. Window length (tag 4) comes before conv_bits
				// (tag 3+), so the read order matters.
				int* _ipts=(int*)_bpts+5;
				if(tag>=4) m_WindowLength=*_ipts++;
				if(tag>=3) conv_bits=*_ipts++;
				VarCprRead.NPORT=conv_bits;
				//Read pulses array
				m_NPulses=new int[m_NEnc];
				for(int i=0;i<m_NEnc;i++) m_NPulses[i]=_ipts[i];

				//Read rest of the header
				m_SType=-1;
				int pos=m_NEnc;
				// Headers other than tag 1 carry SType after the pulses and then 2*NEnc+1 ints
				// that are skipped.
				if(tag!=1) { m_SType=_ipts[pos]; pos+=2*m_NEnc+1; }
				m_RTime=new ReadD2(_ipts[pos]&0xFF,0,_ipts[pos]>>16);
				m_RPoints=new ReadPoints[m_NConv];
				for(int i=0;i<m_NConv;i++) 
					m_RPoints[i]=new ReadPoints(_ipts[pos+1],_ipts[pos+2]);
				m_RAngles=new ReadAngles[m_NEnc];
				for(int i=0;i<m_NEnc;i++) m_RAngles[i]=new ReadAngles(_ipts[pos+3],_ipts[pos+4]);

				//Angle masks unpack
				var tp=1<<(_ipts[pos+3] & 0xff); var ap=(_ipts[pos+3]>>8)&0xff;
				// The mask covers n time bits starting at bit ap; all ones and all ones with the
				// lowest bit cleared mark unusable readings. With n=3 and ap=2, the masks are 28
				// and 24.
				m_angtmask=(tp-1)<<ap;		m_angtmask2=(tp-2)<<ap;
			}
							
			//Start Aggregate Unpack
			m_ptlen=m_lFr*m_NConv;		int aptlen=m_ptlen*m_NPt;
			// The buffer only grows, with 4096 spare ints, and is reused across sections.
			if(m_pts.Length<aptlen) m_pts=new int[aptlen+4096];

			m_encv=new int[m_NPt*m_NEnc];
			var ByteReader=new BitStream(_pts,len+8,m_sectlen);//Read directo from fashion
			m_ActPt=0;
			int _sPt=0;	//Start point for statistics

			int tPt=0;
			for(int i=0; i<m_NPt; ++i)
			{
				int cPt=m_ptlen*m_ActPt;

				int RST=m_RTime.Read(ByteReader);
				if(m_ActPt!=_sPt)
				{
					// Twice the time step must lie in 1..2047. Otherwise the points since _sPt are
					// either interpolated and kept, or dropped by rewinding m_ActPt so that later
					// points overwrite them.
					int RDT=(RST-tPt)*2;
					if(RDT<=0 || RDT>=2048)	//Time-incorrect points
					{
						PSReadStatistics.TimeErrSegments++;
						if(!_FixAngles(_sPt,m_ActPt)) { PSReadStatistics.TimeErrors+=m_ActPt-_sPt; 
						m_ActPt=_sPt; cPt=m_ptlen*m_ActPt; }
						else _sPt=m_ActPt; 	//Set status seen, so they could be interpolated 
					}
				} tPt=RST;

				for(int j=0; j<m_NConv; ++j)
				{
					var RP=m_RPoints[j];
					m_pts[cPt+m_lFr*j]=RP.CSX.Read(ByteReader);
					m_pts[cPt+m_lFr*j+1]=RP.CSY.Read(ByteReader);
					int RBX=RP.CBX.Read(ByteReader);
					int RBY=RP.CBY.Read(ByteReader);
					// B values are always read to keep the bit stream aligned, but they are stored
					// only when a point has four slots per fiber.
					if(m_lFr>2)
					{
						m_pts[cPt+m_lFr*j+2]=RBX;
						m_pts[cPt+m_lFr*j+3]=RBY;
					}
				}
				cPt+=m_ptlen;
				
				int cEnc=m_NEnc*m_ActPt;
				for(int j=0;j<m_NEnc;++j)
				{
					var CRAI=(m_RAngles[j].CTime.Read(ByteReader) & m_angtmask);

					// Zero marks a missing encoder value for _FixAngles to fill. Pulses are not
					// read in this case, so the reading order must match the stream.
					if(CRAI==m_angtmask)
					{ m_encv[cEnc+j]=0; continue; }
					var CP=m_RAngles[j].CPulses.Read(ByteReader);
					if(CRAI==m_angtmask2 || CP==0) 
					{ m_encv[cEnc+j]=0; continue; }
					if(m_SType==-1) CRAI=m_WindowLength/2-CRAI-97; else	//rotate mirror
					CRAI=m_WindowLength/2-CRAI;

					// Scales pulses to a fraction of 2^32, so CP=NPulses/4 gives 1073741824;
					// adding the default offset wraps in int.
					CP=(int)(((long)CP<<32)/m_NPulses[j]);
					m_encv[cEnc+j]=CP+m_dp[j];
				} //j (PulsesRead)
						 								 
				m_ActPt++;
			} //for NPt

			if(_checkAngles && !_FixAngles(_sPt,m_ActPt)) m_ActPt=_sPt;

			//Unpack to section data
			_data.SetPointProperty(m_NConv,m_NEnc,m_WindowLength*2,m_lFr);
			_data.Extra=null; _data.LExtra=0;

			//Set Data Table
			_data.NPts=m_ActPt;	
			_data.Pts=m_pts;
			// Each map record covers 32 points in 6 ints: [1] is the point count and [2..] the
			// encoders at the record start. 70 points give 3 records, the last with 6 points.
			var rmlen=(m_ActPt+31)/32;				//Number of Mapping Records
			_data.AllocMap(rmlen);
			_data.LMap=rmlen;
 			int scPt=0;		//Starting point in loop
			for(int i=0;i<rmlen;i++)
			{	//Mapping arrays
				_data.Map[i*6+1]=Math.Min(m_ActPt-scPt,32);	//NPt
				for( int j=0;j<m_NEnc;j++) _data.Map[i*6+2+j]=m_encv[scPt*m_NEnc+j];
				scPt+=32;
			}
			//Add point at the end of record to calculate encoder for the last element
			if(m_ActPt>0) for( int j=0;j<m_NEnc;j++) _data.Map[rmlen*6+2+j]=m_encv[
				(m_ActPt-1)*m_NEnc+j]+((j % 2)==1 ? 0 : m_vstep);
		}

		//Private functions
		public bool _FixAngles(int Pt0,int NPt)
		{
			if(Pt0==NPt) return true;
			int LEnc=m_NEnc;
			
			//avg:fill in missing encoder values by interpolating
			for(int j=0;j<LEnc;j++)
			{
				// When extrapolating, only encoder 0 advances by vstep per point; the others are
				// held constant.
				double rvstep=(j==0 ? m_vstep : 0);
				int i=Pt0;
				for(;i<NPt;i++) if(m_encv[LEnc*i+j]!=0) break;	//Find first non-zero value
				// A column with no nonzero value cannot be filled. Columns handled before it have
				// already been changed.
				if(i==NPt) return false;
				int t1=m_encv[LEnc*i+j];
				// Points before the first reading are extrapolated backwards at one vstep per
				// point.
				for(int k=Pt0;k<i;k++) m_encv[LEnc*k+j]=t1+(k-i)*(int)rvstep;	//Fill zero values before first nz
				
				for(int k=i+1;k<NPt;k++)
				{
					int t2=m_encv[LEnc*k+j];		if(t2==0) continue;
					// Linear fill between neighbouring readings: 100 at i=2 and 160 at k=5 give
					// 120 and 140.
					double k2=(double)(t2-t1)/(k-i);
					while((++i)<k) m_encv[LEnc*i+j]=((int)(long)(t2+(i-k)*k2)); 
					t1=t2;
				}
				while((++i)<NPt) m_encv[LEnc*i+j]=(t1+=(int)rvstep);	//And fill in after the last
			}	//j (NEnc)
			return true;
		}
	}

	//Read variable bit length - day time
	internal class ReadD1
	{
		int nb,nl;
		VarCprRead vr;
		int last;
		internal ReadD1(int _nb,int _nl,int _nc)
		{
			nb=_nb; nl=_nl;
			vr=new VarCprRead(nb,_nc);
		}
		internal int Read(BitStream br)
		{
			int rt=vr.Read(br);
			last+=rt;
			// Accumulates deltas and returns the running sum shifted left by nl bits.
			return (int)((uint)last<<nl);
		}
	}

	//Read variable bit length, second derivative
	internal class ReadD2
	{
		int nb,nl;
		VarCprRead vr;
		int last1,last2;
		internal ReadD2(int _nb,int _nl,int _nc)
		{
			nb=_nb; nl=_nl;
			vr=new VarCprRead(nb,_nc);
		}
		internal int Read(BitStream br)
		{	
			// Second-order prediction: with last2=10, last1=14 and a read value of 1, the result
			// is 1+28-10=19.
			int rt=vr.Read(br); rt=rt+2*last1-last2; last2=last1; last1=rt;
			return (int)((uint)rt<<nl);
		}
	}

	internal class ReadPoints
	{
		internal ReadD2 CSX,CSY,CBX,CBY;
		internal ReadPoints(int ws,int wb)
		{
			// Each packed word gives the bit width in the low byte, the left shift in the second
			// byte, and the third parameter in the upper half. X and Y share ws, and the B pair
			// shares wb.
			CSX=new ReadD2(ws & 0xff,(ws>>8) & 0xff,ws>>16);
			CSY=new ReadD2(ws & 0xff,(ws>>8) & 0xff,ws>>16);
			CBX=new ReadD2(wb & 0xff,(wb>>8) & 0xff,wb>>16);
			CBY=new ReadD2(wb & 0xff,(wb>>8) & 0xff,wb>>16);
		}
	}

	internal class ReadAngles 
	{
		internal VarCprRead CTime;
		internal ReadD2 CPulses;
		internal ReadAngles(int bt,int bp)
		{
			CTime=new VarCprRead(bt & 0xff,(bt>>8) & 0xff,bt>>16);
			CPulses=new ReadD2(bp & 0xff,0,bp>>16);
		}
	}

	public class PSReadStatistics 
	{
		public static int TimeErrors;
		public static int TimeErrSegments;
		public static int PanErrors;
		public static int PanErrSegments;
		public static int PanZero;
		//Works all time
		public static void InitStatistics() { TimeErrSegments = PanErrSegments = PanErrors = TimeErrors=PanZero=0;}
		public static void PrintStatistics() 
		{	if(TimeErrSegments!=0 || PanErrSegments!=0 || PanZero!=0) 
			{
              LogWin.Default.Log.WriteLine("Time Errors: {0} points in {1} segments", TimeErrors, TimeErrSegments);
              LogWin.Default.Log.WriteLine("Pan Errors: {0} points in {1} segments", PanErrors, PanErrSegments);
              LogWin.Default.Log.WriteLine("Zero Pan Angles: {0}", PanZero);
			}
			InitStatistics();	}
	}
}
