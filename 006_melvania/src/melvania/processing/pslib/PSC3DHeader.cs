/*
 * Holds the project header's scanner settings as raw strings and converts them on demand into
 * typed resolutions, angles, scan areas and temperatures. Each getter parses with InvDouble.Parse
 * and returns a default-constructed value when its string is null. A FullScan value starting with
 * 't' or 'T' overrides the start and end angles to 0 and 185 degrees. Without it, the end angle
 * falls back to start plus FOV when no end angle is given. GetFOV subtracts start from end, so it
 * follows the same rules.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.Gen.BCF;
using norlania.lib.math;

namespace melvania.processing.pslib
{
	//Header record for project
	public class PSC3DHeader
	{
		/* Fields from HHeader.APWS00,HScaners.APWS02 and HSPriv.APWS05and Scanner Table*/
		public string ConfigName;
		public string PrvName;
		public byte[] PrvFile;
		public string ScanTime;
		public string ScannerId;
		public string FOV, HDens, VDens;
		public string FreqRatio;
		public string AngleStart, AngleEnd;
		public string FullScan;
		public string UserPanZero, ZeroPanIndex;
		public string ScanAreas;
		/// <summary>
		/// Four raw temperature slots, allocated by the constructor; GetTemp reads exactly these
		/// four.
		/// </summary>
		public string[] T;
		//Create field
		public PSC3DHeader()
		{ T=new string[4]; }

		//Typed Access Routines to database
		public PSSphericalResolution GetHRes()
		{
			PSSphericalResolution cv=new PSSphericalResolution();
			if(HDens!=null) cv.PPD=InvDouble.Parse(HDens); 
			return cv;
		} //HDens

		public PSSphericalResolution GetVRes()
		{
			PSSphericalResolution cv=new PSSphericalResolution();
			if(VDens!=null) cv.PPD=InvDouble.Parse(VDens);
			return cv;
		} //HDens

		private bool GetIsFullVolume() { return FullScan != null ? FullScan.ToLower()[0] == 't' : false; }

		public PSSphericalAngle GetAStart()
		{
			PSSphericalAngle cv=new PSSphericalAngle();
			if(GetIsFullVolume()) cv.Deg=0;
			else
			if(AngleStart != null) cv.Deg=InvDouble.Parse(AngleStart); 
			return cv;
		} //HDens

		public PSSphericalAngle GetAEnd()
		{
			PSSphericalAngle cv=new PSSphericalAngle();
			if(GetIsFullVolume()) cv.Deg=185;
			else if(AngleEnd != null) cv.Deg=InvDouble.Parse(AngleEnd);
			else if(FOV != null) { cv.FOV=InvDouble.Parse(FOV); cv+=GetAStart(); }
			return cv;
		} //HDens

		public PSSphericalAngle GetFOV()
		{	return GetAEnd()-GetAStart(); }

		public bool HaveUPZ()
		{ return UserPanZero!=null; }

		public PSSphericalAngle GetUPZ()
		{
			PSSphericalAngle cv=new PSSphericalAngle();
			if(UserPanZero!=null) cv.Deg=InvDouble.Parse(UserPanZero);		
			return cv;
		}

		//Routine for scanarea processing
		public PSSphericalAngle[] GetScanAreas()
		{
			if(ScanAreas==null) return null;
			string[] ar;
			// Without a '.', commas are taken as decimal separators and only ';' splits values;
			// otherwise both ',' and ';' split them.
			if(!ScanAreas.Contains(".")) ar=ScanAreas.Replace(',','.').Split(';');
			else ar=ScanAreas.Split(',',';');
			// Rounds the count down to a multiple of four, e.g. 10 values give 8 and the last 2
			// are dropped.
			int cnt=ar.Length & ~3;

			PSSphericalAngle[] ret=new PSSphericalAngle[cnt];
			for(int i=0;i<cnt;i++) { ret[i].Deg=InvDouble.Parse(ar[i]); }

			return ret;
		}

		//Get real temperatures - -300 when non present
		public double[] GetTemp()
		{
			double[] ret=new double[4];
			// A missing reading becomes -300, so callers can tell absent slots apart.
			for(int i=0;i<4;i++) ret[i]=T[i]==null ? -300 : InvDouble.Parse(T[i]);
			return ret;
		}
	};
}
