/*
 * Reads and writes marker lists in several formats: whitespace-separated ASCII, exported CSV
 * tables, XML through XmlSerializer, and a fixed-layout binary block that can also be appended to
 * an existing binary project file. ReadMarkerFile picks the reader from a type string, then
 * rescales coordinates through SetUnits unless the file declared its units. The ASCII and binary
 * writers emit fields in the same order their readers expect, so the files round-trip. The ASCII
 * and XML readers log a parse exception and keep the markers read before it, and return null when
 * nothing was read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using norlania.lib.math.geom;
using norlania.lib.math;

namespace melvania.processing.markers.io{
    public class MarkerIO{
        /// <summary>
        /// Equals int.MaxValue, so a normal component or quality in [-1, 1] becomes a full-range
        /// Int32 in the binary format and is divided back on read.
        /// </summary>
        public const double NORM_COEFF=2147483647; // 0x7fffffff

        /// <summary>
        /// _units is the scale passed to SetUnits; 0 makes SetUnits choose one from the extent of
        /// the points compared with _maxdist.
        /// </summary>
        public static List<MarkerAA> ReadMarkerFile(string _fn, string _type, double _units, double _maxdist)
        {
            List<MarkerAA> points = null;
            bool bUnitsDef = false;
            // Any type other than these three goes to the CSV reader, and only "csv:base" selects
            // the "Scan@B" columns.
            if (_type=="mrk" || _type=="xyz" || _type=="txt") points = ReadFile(_fn, out bUnitsDef);
            else {
				string sType = (_type=="csv:base") ? "Scan@B" : "Scan";
                points = ReadCSVFile(_fn, sType); 
                bUnitsDef = true; // in millimeters
            }
            // Coordinates are scaled only when the ASCII file had neither a .mrk name nor a #units
            // line; CSV values are left as read.
            if (points!=null && !bUnitsDef)
                SetUnits(points, _units, _maxdist);
            return points;
        }

        #region csv format
        /// <summary>
        /// Returns null if the "*** " line never appears, and otherwise a list, which may be empty.
        /// </summary>
        public static List<MarkerAA> ReadCSVFile(string _fname, string _type)
        {
			// Any _type other than "scan@b", in any letter case, falls back to the "Scan" columns.
			_type = (_type.ToLower()=="scan@b")?"Scan@B":"Scan";
            StreamReader rdr = new StreamReader(_fname);
            string s;
            // Discards every line up to and including the first one starting with "*** "; the line
            // after it is the header.
            do {
                s = rdr.ReadLine();
                if (s == null)
                    return null;
            } while (!s.StartsWith("*** "));
            // header
            string HEADER = rdr.ReadLine();
            string[] fflist = HEADER.Split(new char[] { ',' });
            // Columns are found by exact header text, for example "Scan X" when _type is "Scan". A
            // missing column gives index -1, and reading that index from a row throws.
            int iName = Array.IndexOf(fflist, "Name");
            int iTLSX = Array.IndexOf(fflist, _type + " X");
            int iTLSY = Array.IndexOf(fflist, _type + " Y");
            int iTLSZ = Array.IndexOf(fflist, _type + " Z");
            List<MarkerAA> mrks = new List<MarkerAA>();
            for (; ; )
            {
                // End of file is turned into "Average", so reading stops either at a row whose
                // first field is "Average" or at the end of the stream.
                string[] ll=(rdr.ReadLine()??"Average").Split(new char[] { ',' });
                if (ll[0]=="Average")
                    break;
                mrks.Add(new MarkerAA(ll[iName],
                    InvDouble.Parse(ll[iTLSX]), InvDouble.Parse(ll[iTLSY]), InvDouble.Parse(ll[iTLSZ]), MarkerType.Rectangular));
            }
            rdr.Close();
            return mrks;
        }
        #endregion

        #region xml format
        public static bool SaveFileXml(string fn, List<MarkerAA> markers)
        {
            return SaveFileXml(fn, markers.ToArray());
        }

        public static bool SaveFileXml(string fn, MarkerAA[] markers)
        {
            // Each marker is copied into the serializable type, with doubles converted to decimal,
            // before the whole array is written.
            MarkersXMLMarkerXML[] points = new MarkersXMLMarkerXML[markers.Length];
            for (int k = 0; k < markers.Length; k++)
            {
                var xml_point = new MarkersXMLMarkerXML();
                MarkerAA mrk = markers[k];
                xml_point.Name = mrk.Name;
                xml_point.Type = mrk.Type.ToString();
                xml_point.X = (decimal)mrk.Point3D.X;
                xml_point.Y = (decimal)mrk.Point3D.Y;
                xml_point.Z = (decimal)mrk.Point3D.Z;
                xml_point.VX = (decimal)mrk.Norm.X;
                xml_point.VY = (decimal)mrk.Norm.Y;
                xml_point.VZ = (decimal)mrk.Norm.Z;
                xml_point.p1 = (decimal)mrk.p1;
                xml_point.p2 = (decimal)mrk.p2;
                xml_point.p3 = (decimal)mrk.p3;
                xml_point.p4 = (decimal)mrk.p4;
                xml_point.Color = mrk.IColor;
                points[k]=xml_point;
            }
            MarkersXML mrksXML = new MarkersXML();
            mrksXML.MarkerXML = points;
            XmlSerializer x = new XmlSerializer(typeof(MarkersXML));
            // FileMode.Create truncates an existing file. A serialization error closes the stream
            // and returns false, which can leave a partial file.
            Stream strm = new FileStream(fn, System.IO.FileMode.Create);
            try
            {
                x.Serialize(strm, mrksXML);
            }
            catch (Exception) { strm.Close(); return false; }
            strm.Close();
            return true;
        }
        #endregion

        public static bool SaveFile(string fn, List<MarkerAA> markers, string[] head, bool qxyz)
		{
			return SaveFile(fn, markers.ToArray(), head, qxyz);
		}

		/// <summary>
		/// With qxyz only X, Y and Z are written. Otherwise 19 columns are written in the order
		/// ReadFile parses a full record. Exceptions are logged and the method returns false.
		/// </summary>
		public static bool SaveFile(string fn, MarkerAA[] markers, string[] head, bool qxyz)
		{
			try
			{
				Stream strm = new FileStream(fn, FileMode.Create);
				if (strm != null)
				{
					StreamWriter wrt = new StreamWriter(strm);
                    // Header lines are written unchanged, so they should begin with '#' or ';' for
                    // ReadFile to skip them when the file is read back; "#units" lines are the
                    // exception and are parsed.
                    wrt.NewLine = "\r\n";
					if (head != null)
					    foreach (var s in head)
						    wrt.WriteLine(s);
					string fmt = (qxyz)?"{0}\t{1}\t{2}":"{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15:F0}\t{16}\t{17}\t{18}";
					foreach (var mrk in markers)
					{
                        var pt3 = mrk.Point3D;
                        if (qxyz)
							wrt.WriteLine(fmt, InvDouble.toString(pt3.X, "F6"), InvDouble.toString(pt3.Y, "F6"), InvDouble.toString(pt3.Z, "F6"));
						else
						{
							var norm = mrk.Norm;
							var sph = mrk.PointSph;
							// The two spherical angles are divided by the same constant ReadFile
							// multiplies them by, so they survive a write and read. The spherical
							// distance goes through format {15:F0} and the pixel coordinates are
							// written as they are.
							wrt.WriteLine(fmt, mrk.Name, mrk.Type.ToString(), mrk.IColor.ToString(), InvDouble.toString(pt3.X, "F6"), InvDouble.toString(pt3.Y, "F6"), InvDouble.toString(pt3.Z, "F6"),
							              InvDouble.toString(norm.X, "F6"), InvDouble.toString(norm.Y, "F6"), InvDouble.toString(norm.Z, "F6"), InvDouble.toString(mrk.p1, "F6"), InvDouble.toString(mrk.p2, "F6"), InvDouble.toString(mrk.p3, "F6"), InvDouble.toString(mrk.p4, "F6"),
							              InvDouble.toString(sph.X / 11930464.711111112, "F4"), InvDouble.toString(sph.Y / 11930464.711111112, "F4"), sph.Z, mrk.px, mrk.py, InvDouble.toString(mrk.qual, "F4"));
						}
					}
					wrt.Close();
					return true;
				}
			}
			catch (Exception ex) { melvania.lib.Gen.LogWin.TraceError(ex); }
			return false;
		}

        /// <summary>
        /// Returns null when the file cannot be deserialized or when no marker converts
        /// successfully.
        /// </summary>
        public static List<MarkerAA> ReadFileXml(string fn)
        {
            MarkersXML mrksXML = null;
            XmlSerializer mrksXMLSerializer = new XmlSerializer(typeof(MarkersXML));
            var UrlFile = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                mrksXML = (MarkersXML)mrksXMLSerializer.Deserialize(UrlFile);
            }
            catch (Exception ex) 
            { 
                melvania.lib.Gen.LogWin.TraceErrorEx(ex);
                UrlFile.Close(); return null; 
            }
            UrlFile.Close();
            var mrks = new List<MarkerAA>();
            // A marker whose Type string does not name a MarkerType stops the loop; markers
            // converted before it are still returned.
            try
            {
                foreach (var mrk in mrksXML.MarkerXML)
                {
                    var typ = (MarkerType)Enum.Parse(typeof(MarkerType), mrk.Type);
                    var pmrk = new MarkerAA(mrk.Name, (double)mrk.X, (double)mrk.Y, (double)mrk.Z, typ, mrk.Color);
                    var vn = new VD3((double)mrk.VX, (double)mrk.VY, (double)mrk.VZ);
                    pmrk.Type = typ;
                    pmrk.Norm = vn;
                    pmrk.p1 = (double)mrk.p1;
                    pmrk.p2 = (double)mrk.p2;
                    pmrk.p3 = (double)mrk.p3;
                    pmrk.p4 = (double)mrk.p4;
                    mrks.Add(pmrk);
                }
            }
            catch (Exception ex) { melvania.lib.Gen.LogWin.TraceError(ex); }
            if (mrks.Count == 0)
                return null;
            return mrks;
        }

		#region ascii format

		public static List<MarkerAA> ReadFile(string fn) {
			bool _UnitsDefined;
			return ReadFile(fn, out _UnitsDefined);
		}

		/// <summary>
		/// _UnitsDefined reports whether the coordinates already carry a known scale, which
		/// ReadMarkerFile uses to decide whether to call SetUnits.
		/// </summary>
		public static List<MarkerAA> ReadFile(string fn, out bool _UnitsDefined)
		{
			List<MarkerAA> mrks = new List<MarkerAA>();
			double units = 1.0f;
			// A .mrk extension counts as declared units even without a #units line.
			_UnitsDefined = fn.EndsWith(".mrk");
			StreamReader rdr = null;
			try
			{
				rdr = new StreamReader(fn);
				int inc = 1;
				for (; ; )
				{
					string s;
					if ((s = rdr.ReadLine()) == null)
						break;
					string[] ll = s.Split(new char[] { ' ', '\t', '\r', '\n' });
					// "#units k" is checked before the comment tests and multiplies the
					// coordinates of later full records by k; lines before it use 1.
					if (ll[0] == "#units")
					{
						units = InvDouble.Parse(ll[1]);
						_UnitsDefined = true;
						continue;
					}
					// The comment tests run on the raw first token, so a line with leading
					// whitespace has an empty first token and is not treated as a comment.
					if (ll[0].Length > 0 && ll[0][0] == ';') continue;
					if (ll[0].Length > 0 && ll[0][0] == '#') continue;
					// skip empty strings!!!
					ll = Array.FindAll<string>(ll, delegate(string x) { return x != ""; });
					if (ll.Length < 3)
						continue;
					// A full record of 13 or more tokens is name, type, color, x, y, z, nx, ny,
					// nz, p1 to p4. Sixteen tokens add spherical values, 18 add pixel x and y, and
					// 19 add quality.
					if (ll.Length >= 13)
					{
						string name = ll[0];
						var typ = (MarkerType)Enum.Parse(typeof(MarkerType), ll[1]);
						int clr = int.Parse(ll[2]);
						double x = InvDouble.Parse(ll[3]) * units;
						double y = InvDouble.Parse(ll[4]) * units;
						double z = InvDouble.Parse(ll[5]) * units;
						var pmrk = new MarkerAA(name, x, y, z, typ);
						pmrk.IColor = clr;
						pmrk.Norm = new VD3(InvDouble.Parse(ll[6]), InvDouble.Parse(ll[7]), InvDouble.Parse(ll[8]));
						pmrk.p1 = InvDouble.Parse(ll[9]);
						pmrk.p2 = InvDouble.Parse(ll[10]);
						pmrk.p3 = InvDouble.Parse(ll[11]);
						pmrk.p4 = InvDouble.Parse(ll[12]);
						if (ll.Length >= 16)
						{
							x = InvDouble.Parse(ll[13]) * 11930464.711111112;
							y = InvDouble.Parse(ll[14]) * 11930464.711111112;
							z = InvDouble.Parse(ll[15]);
							pmrk.PointSph = new VD3(x, y, z);
						}
						if (ll.Length >= 18)
						{
							pmrk.px = int.Parse(ll[16]);
							pmrk.py = int.Parse(ll[17]);
							if (ll.Length >= 19)
								pmrk.qual = InvDouble.Parse(ll[18]);
						}
						mrks.Add(pmrk);
						continue;
					}
					// A line of 4 to 12 tokens is read as name followed by x, y, z. Exactly 3
					// tokens are x, y, z with a generated name "$$1", "$$2" and so on.
					if (ll.Length >= 4)
						mrks.Add(MakeMrk(ll[0], ll, 1));
					else
						mrks.Add(MakeMrk("$$" + (inc++).ToString(), ll, 0));
				}
			}
			catch (Exception ex) { melvania.lib.Gen.LogWin.TraceError(ex); }
			finally { if (rdr != null) rdr.Close(); }
			if (mrks.Count == 0) return null;
			return mrks;
		}

		private static MarkerAA MakeMrk(string name, string[] ll, int ind)
		{
			double x = InvDouble.Parse(ll[ind]);
			double y = InvDouble.Parse(ll[ind + 1]);
			double z = InvDouble.Parse(ll[ind + 2]);
			return new MarkerAA(name, x, y, z, MarkerType.Rectangular);
		}
		#endregion

		#region binary format

		/// <summary>
		/// Reads the block layout written by SaveFileBin: a count, six header ints, then one record
		/// per marker. Coordinates are stored as whole numbers.
		/// </summary>
		public static List<MarkerAA> ReadFileBin(FileStream inp)
		{
			var rdr = new BinaryReader(inp);
			int N = rdr.ReadInt32();
			var mrks = new List<MarkerAA>();
			// read header (sized block)
			for (int j = 0; j < 6; j++) rdr.ReadInt32();
			for (int i = 0; i < N; i++)
			{
				int nameLen = rdr.ReadInt16();
				char[] carr = new char[nameLen];
				for (int c = 0; c < nameLen; c++)
					carr[c] = (char)rdr.ReadInt16();
				// SaveFileBin pads odd-length names with one zero char to make the count even.
				// That pad is dropped here, so "ABC" is stored as 4 chars and read back as "ABC".
				if (carr[nameLen - 1] == 0)
					nameLen--;
				string nam = new string(carr, 0, nameLen);
				char ctyp = (char)rdr.ReadByte();
				MarkerType typ = MarkerType.Unknown;
				switch (ctyp)
				{
					case 'R': typ = MarkerType.Rectangular; break;
					case 'S': typ = MarkerType.Spherical; break;
					case 'C': typ = MarkerType.Circular; break;
				}
				// Counts the Int32 fields that follow this byte. The fields read below are color,
				// 3 position, 3 normal, p1 to p4, quality and 3 spherical, which makes 15; any
				// count above 15 is skipped after the marker is added.
				int len = rdr.ReadByte();
				var clr = rdr.ReadInt32();	// color
				var x = rdr.ReadInt32();
				var y = rdr.ReadInt32();
				var z = rdr.ReadInt32();
				double nx = rdr.ReadInt32() / NORM_COEFF;
				double ny = rdr.ReadInt32() / NORM_COEFF;
				double nz = rdr.ReadInt32() / NORM_COEFF;
				var pmrk = new MarkerAA(nam, x, y, z, typ);
				pmrk.Norm = new VD3(nx, ny, nz);
				pmrk.p1 = rdr.ReadInt32();
				pmrk.p2 = rdr.ReadInt32();
				pmrk.p3 = rdr.ReadInt32();
				pmrk.p4 = rdr.ReadInt32();
				pmrk.qual = rdr.ReadInt32() / NORM_COEFF;
				var xx = rdr.ReadInt32();
				var yy = rdr.ReadInt32();
				var zz = rdr.ReadInt32();
				pmrk.PointSph = new VD3(xx, yy, zz);
				mrks.Add(pmrk);

				//skip other values
				for(;len>15;len--)
					rdr.ReadInt32();
			}
			return mrks;
		}

		public static int SaveFileBin(FileStream fout, List<MarkerAA> arr, double[,] matr) {
			return SaveFileBin(fout, arr.ToArray(), matr);
		}

		/// <summary>
		/// Writes one marker block at the stream's current position and returns its length in
		/// bytes. When matr is given, it transforms each position and normal before writing.
		/// </summary>
		public static int SaveFileBin(FileStream fout, MarkerAA[] arr, double[,] matr)
		{
			long beg = fout.Position;			// start of this block
			var N = arr.Length;
			var wrt = new BinaryWriter(fout);
			var matrT = (matr == null) ? null : new Matr(matr);
			wrt.Write(N);
			// write header (sized block)
			for (int j = 0; j < 6; j++) wrt.Write(0);
			for (int i = 0; i < N; i++)
			{
				var mrk = arr[i];
				// write name length in chars padded to even; next are unicode (2 bytes per char) name chars
				string nam = mrk.Name;
				int nlen = nam.Length;
				// The name length is rounded up to even. For example, a 5-char name writes 6, then
				// 5 UTF-16 units and one zero short.
				wrt.Write((short)(nlen + (nlen & 1)));
				for (int c = 0; c < nlen; c++)
					wrt.Write((short)nam[c]);
				if ((nlen & 1) != 0) wrt.Write((short)0);
				char ch = 'U';
				switch (mrk.Type)
				{
					case MarkerType.Rectangular: ch = 'R'; break;
					case MarkerType.Circular: ch = 'C'; break;
					case MarkerType.Spherical: ch = 'S'; break;
				}
				wrt.Write((byte)ch);
				// The declared field count of 15 matches the Int32 fields written below, which
				// ReadFileBin relies on to skip nothing.
				wrt.Write((byte)(15));
				// write color as integer
				wrt.Write(mrk.IColor);

				var pt = mrk.Point3D;
				var norm = mrk.Norm;
				// Position is transformed as a point and the normal as a direction; the stored
				// marker is not changed.
				if (matrT != null)
				{
					pt = matrT.Apply(ref pt);
					norm = matrT.ApplyToVector(ref norm);
				}
				wrt.Write((int)pt.X);
				wrt.Write((int)pt.Y);
				wrt.Write((int)pt.Z);

				wrt.Write((int)(norm.X * NORM_COEFF));
				wrt.Write((int)(norm.Y * NORM_COEFF));
				wrt.Write((int)(norm.Z * NORM_COEFF));

				wrt.Write((int)mrk.p1);
				wrt.Write((int)mrk.p2);
				wrt.Write((int)mrk.p3);
				wrt.Write((int)mrk.p4);

				// Quality is capped at 1.0 before scaling so the product stays within Int32 range.
				wrt.Write((int)(Math.Min(mrk.qual, 1.0)  * NORM_COEFF));

				var sph = mrk.PointSph;
				wrt.Write((int)sph.X);
				wrt.Write((int)sph.Y);
				wrt.Write((int)sph.Z);
			}
			return (int)(fout.Position - beg);
		}

		#endregion

		/// <summary>  grouping
		/// #set name, mark1, mark2, mark3
		/// </summary>
		public static string[][] ReadSets(string fn)
		{
			var lst = new List<string[]>();
			var rdr = new StreamReader(fn);
			for (; ; )
			{
				string s = rdr.ReadLine();
				if (s == null) break;
				// Splitting on both ',' and ' ' leaves empty entries after ", ". For example,
				// "#set A, m1, m2" gives "A", "", "m1", "", "m2".
				if (s.StartsWith("#set "))
					lst.Add(s.Substring(5).Split(new char[] { ',', ' ', '\r', '\n' }));
			}
			rdr.Close();
			return lst.ToArray();
		}

        /// <summary>
        /// Reads an ASCII file, scales it automatically with diam as the reference size, and saves
        /// it in full-record form with a "#units 1" header, so a later read applies no second
        /// scale.
        /// </summary>
        public static void CvtMarkersFromTopo(string _mrk, string newFile, double diam)
        {
            var mrks = ReadFile(_mrk);
            var units = SetUnits(mrks, 0, diam);
            string[] head = { "# Generated from " + _mrk + ". Coeff=" + units.ToString("F0"), "#units 1"};
            SaveFile(newFile, mrks, head, false);
        }

        /// <summary>
        /// Returns the factor applied. Each marker's Point3D is multiplied in place.
        /// </summary>
        private static double SetUnits(List<MarkerAA> _mrk, double units, double diam)  // mm
        {
			if (units == 0)
			{
			    var minP = VD3.MaxValue;
				var maxP = VD3.MinValue;
				foreach (var mrk in _mrk)
				{
					var p3 = mrk.Point3D;
					minP.SetMin(ref p3);
					maxP.SetMax(ref p3);
				}
				// sz is the largest side of the axis-aligned bounding box, and k compares the
				// expected size diam with it.
				double sz = Math.Max(maxP.X - minP.X, Math.Max(maxP.Y - minP.Y, maxP.Z - minP.Z));
				double k=diam / sz;
				// The cut-offs are the geometric means of adjacent candidates 1, 1000, 25400 and
				// 1e6. For example, diam 50000 and sz 50 give k = 1000, which lies between √1000 ≈
				// 31.6 and √(1000·25400) ≈ 5040, so units is 1000.
				units=(k<Math.Sqrt(1000)) ? 1.0 : (k<Math.Sqrt(1000.0*25400)) ? 1000.0 : ((k < Math.Sqrt(25400e6)) ? 25400.0 : 1e6);
			}
            foreach (var mrk in _mrk)
				mrk.Point3D.NMul(units);	// to mm
			return units;
		}

        /// <summary>
        /// Writes name and coordinates divided by units, joined by sep.
        /// </summary>
        public static void SaveTopo(string outname, List<MarkerAA> found, double units, bool zup, string sep)
        {
            var wrt = new StreamWriter(outname);
            wrt.NewLine = "\r\n";
            foreach (var mrk in found) 
            {
				double x = mrk.Point3D.X;
				// When zup is false the axes are remapped: output y is the stored Z and output z
				// is the negated stored Y.
				double y = (zup) ? mrk.Point3D.Y : mrk.Point3D.Z;
				double z = (zup) ? mrk.Point3D.Z : -mrk.Point3D.Y;
                wrt.WriteLine("{0}{4}{1}{4}{2}{4}{3}", mrk.Name, InvDouble.toString(x / units, "F6"), InvDouble.toString(y / units, "F6"), InvDouble.toString(z / units, "F6"), sep);
            }
            wrt.Close();
        }

		#region append new markers to file (RiscanProject Binary format)
		/// <summary>
		/// Returns false when the low three bytes of the first int do not match the expected
		/// signature. Otherwise it appends a marker block at the end of the file.
		/// </summary>
		public static bool AddMarkersToBTX(string fn, MarkerAA[] mrks, double[,] matr)
		{
			var fs = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite);
			var rdr = new BinaryReader(fs);
			var head = rdr.ReadInt32();
			if ((head & 0x00ffffff) != 0x00585442) { fs.Close(); return false; }	// unknown format

			long len = fs.Length;
			fs.Seek(len, SeekOrigin.Begin);
			if (matr != null)
				new Matr(matr);
			var wrt = new BinaryWriter(fs);
			// A 4-byte placeholder is written first and is later overwritten with the block size.
			wrt.Write(0);
			int nbts = SaveFileBin(fs, mrks, matr);
			var endPos = fs.Position;

			// patch OBJS data
			fs.Seek(len, SeekOrigin.Begin);
			// The size includes the 4-byte size field itself. For example, a 300-byte marker block
			// stores 304.
			wrt.Write(nbts+4);
			// Writes the 8-byte offset where the appended block starts, which is the old file
			// length, at byte 56 of the file.
			fs.Seek(7*8, SeekOrigin.Begin);
			wrt.Write(len);
			
			fs.Close();
			return true;
		}
		#endregion

		/// <summary>
		/// Copies _fi to _fo, replacing coordinates of markers found in _NewData by name.
		/// </summary>
		public static void UpdateMrkFile(string _fi, List<MarkerAA> _NewData, string _fo, bool _saveMissing)
		{
			var rdr = new StreamReader(_fi);
			var wrt = new StreamWriter(_fo);
			wrt.NewLine = "\r\n";
			for (; ; )
			{
				string s = rdr.ReadLine();
				if (s == null) break;
				var ll = s.Split(new char[] { ' ', '\t' });
				// Lines with fewer than 6 fields, or starting with '#' or a space, are copied
				// unchanged; empty lines fall in the first case.
				if (ll.Length < 6 || s[0] == '#' || s[0] == ' ')
				{
					wrt.WriteLine(s);
					continue;
				}
				var mrk = _NewData.Find(delegate(MarkerAA x) { return x.Name == ll[0]; });
				if (mrk != null)
				{
					// Fields 3 to 5 are the x, y, z columns of the full-record layout, rounded to
					// whole numbers here.
					ll[3] = InvDouble.toString(mrk.Point3D.X, "F0");
					ll[4] = InvDouble.toString(mrk.Point3D.Y, "F0");
					ll[5] = InvDouble.toString(mrk.Point3D.Z, "F0");
				}
				// Unmatched data lines are dropped unless _saveMissing is set, in which case they
				// are rewritten tab-joined.
				if (mrk==null && !_saveMissing)
					continue;
				string ss = ll[0];
				for (int i = 1; i < ll.Length; i++)
					ss += "\t" + ll[i];
				wrt.WriteLine(ss);
			}
			rdr.Close();
			wrt.Close();
		}
    }
}
