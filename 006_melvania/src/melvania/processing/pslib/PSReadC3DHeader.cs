/*
 * Collects scan header fields from a C3D file's comments into a PSC3DHeader. ReadHeader creates a
 * private reader and passes it to ReadComments as the IPSProcComment callback. NeedComment chooses
 * which names are wanted and whether as bytes, and ProcComment or ProcCommentBin store the
 * delivered values.
 */
using System;

namespace melvania.processing.pslib
{
	public class PSReadC3DHeader : IPSProcComment
	{
		public static PSC3DHeader ReadHeader(PSC3DFile file)
		{
			PSReadC3DHeader rd = new PSReadC3DHeader();
			file.ReadComments(rd, true);
			return rd.m_Header;
		}

		private PSReadC3DHeader()
		{
			m_Header = new PSC3DHeader();
		}

		public bool NeedComment(string name, out bool needBin)
		{
			needBin = false;
			// Every T_BEFORE name is accepted here, but ProcComment stores only the listed
			// variants. Other names match by suffix, so prefixed forms such as Params/FOV also
			// pass.
			if (name.StartsWith("T_BEFORE")) return true;
			foreach (string s in comments) if (name.EndsWith(s)) return true;
			if (name == "PrvFile")
			{
				needBin = true;
				return true;
			}
			return false;
		}

		public void ProcCommentBin(string name, byte[] val)
		{
			if (name == "PrvFile") m_Header.PrvFile = val;
		}

		public void ProcComment(string name, string val)
		{
			// Commas become dots so decimals use one separator. FreqRatio, FullScan and the
			// identification and name fields keep the raw text.
			string v = val.Replace(',', '.');
			switch(name)
			{
				case "Params/FOV": case "FOV": m_Header.FOV = v; break;
				case "T_BEFORE_0":case "T_BEFORE0":case "T_BEFORE_LASER": m_Header.T[0] = v; break;
				case "T_BEFORE1":case "T_BEFORE_RECEIVER": m_Header.T[1] = v; break;
				case "T_BEFORE2":case "T_BEFORE_BOARD": m_Header.T[2] = v; break;
				case "Spherical/HDens": case "HDens": m_Header.HDens = v; break;
				case "Spherical/VDens": case "VDens": m_Header.VDens = v; break;
				case "Spherical/FreqRatio": m_Header.FreqRatio = val; break;
				case "ViPreferences/LeftAngle": case "LeftAngle": m_Header.AngleStart = v; break;
				case "ViPreferences/RightAngle": case "RightAngle": m_Header.AngleEnd = v; break;
				case "ViPreferences/FullVolumeScan": m_Header.FullScan = val; break;
				case "UserPanZero": m_Header.UserPanZero = v; break;
				case "ZeroPanIndex": m_Header.ZeroPanIndex = v; break;

				case "ScannerId": case "Log/ScannerId": case "ScannerIdentification/ScannerId":
					// Only the first scanner id is kept, whichever of the three names it arrives
					// under.
					if (m_Header.ScannerId == null) m_Header.ScannerId = val; break;
				case "Configurations/Current": case "Configuration": m_Header.ConfigName = val; break;
				case "ScanTime": m_Header.ScanTime = val; break;
				case "PrvName": m_Header.PrvName = val; break;
				case "ScanAreas": m_Header.ScanAreas = val; break;
			}
		}


		/// <summary>
		/// Suffixes tested by NeedComment. PrvFile is checked separately because it is requested as
		/// binary.
		/// </summary>
		private static string[] comments = new string[]{"FOV","HDens","VDens", "FreqRatio"
														 ,"LeftAngle", "RightAngle", "FullVolumeScan"
														 ,"UserPanZero", "ZeroPanIndex", "ScannerId"
														 ,"Configurations/Current", "Configuration",  "ScanTime", "PrvName", "ScanAreas"};

		PSC3DHeader m_Header;
	};
}
