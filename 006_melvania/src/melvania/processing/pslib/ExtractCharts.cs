/*
 * Reads per-pan or per-point tables from a PSC3DFile and writes each table column as one section
 * of a chart file. Tilt, marker and angle tables come from PSGetCharts; second-head counts come
 * from the file itself. Each table has one row per pan position or point and one column per
 * series. Every series is written in column order, and then the writer is closed. When the reader
 * returns null, the method returns before the ChartWriter is created.
 */
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.processing.pslib
{
	/// <summary>
	/// Provides Charts based on Exploded Surface and Exploded Map Mode c3d files.
	/// </summary>
	public class ExtractCharts
	{
        /// <summary>
        /// Extracts the tilt charts.
        /// </summary>
		public static void ExtractTilt(string fname, int npan, PSC3DFile c3d, int npass)
		{
			float[,] tc = PSGetCharts.ReadTiltCharts(c3d, npan, npass);
			if (tc == null) return;

            // The x step spreads the rows over a full turn; for example, npan = 720 gives 0.5 deg
            // per row.
            ChartWriter cw = new ChartWriter(fname, "deg", (float)(360.0 / npan), npan);
			string[] tcname = {"T0","T1","R0","R1","TX","TY","TCX","TCY","CTemp"};
			for (int i=0; i<9; i++)
			{
				// Only the ninth column, CTemp, is labelled "deg"; the other eight are labelled
				// "sec".
				cw.AddSection(1, tcname[i], (i==8? "deg": "sec"));
				for (int j=0; j<npan; j++)
					cw.Write(tc[j, i]);
			}
			cw.Close();
		}

        /// <summary>
        /// Extracts the reflective marker charts.
        /// </summary>
		public static void ExtractReflMarker(string fname, PSC3DFile c3d, int npass)
		{
			float[,] tc = PSGetCharts.ReadRMarkerCharts(c3d, npass);
			if (tc == null) return;

			int npan = tc.GetLength(0);
			int ns = tc.GetLength(1);

			ChartWriter cw = new ChartWriter(fname, "pt", 1, npan);
			for (int i=0; i<ns; i++)
			{
				string sname; string units;
				// Columns alternate between amplitude and distance for each marker; for example, i
				// = 3 gives "D1" in "mcm".
				if (i%2 == 0) { sname = "A" + (i/2); units = "un"; }
				else { sname = "D" + (i/2); units = "mcm"; }
				cw.AddSection(1, sname, units);
				for (int j=0; j<npan; j++)
					cw.Write(tc[j, i]);
			}
			cw.Close();
		}

		/// <summary>
		/// Extracts angles.
		/// </summary>
		public static void ExtractAngles(string fname, PSC3DFile fx, 
			double from, double to, int step, int npass, bool saveSig, bool saveBase)
		{
            string[] sname;
            float[,] tc = PSGetCharts.GetCharts(fx, from, to, step, npass, saveSig, saveBase, out sname);
            if (tc == null) return;

			int npan = tc.GetLength(0);
			int ns = tc.GetLength(1);

            ChartWriter cw = new ChartWriter(fname, "pts", step, npan);
			for (int i=0; i<ns; i++)
			{
				// Columns 0 to 7 alternate "deg" and "min", and every column from index 8 on is
				// labelled "un".
				cw.AddSection(1, sname[i], (i>= 8? "un": (i%2==0? "deg": "min")));
				for (int j=0; j<npan; j++)
					cw.Write(tc[j, i]);
			}
            cw.Close();
		}


		/// <summary>
        /// Writes the second head statistics as charts.
		/// </summary>
        /// <returns>The array of mirror positions.
        /// </returns>
        public static int[,] ExtractSecondHead(string fname, PSC3DFile fx)
		{
			int[,] stat = fx.GetSecondHeadStat();
			int np = stat.GetLength(0);

            ChartWriter cw = new ChartWriter(fname, "deg", (float)(360.0 / np), np);
			
			string[] sname = {"Mirror","CMirror","RMirror","Pan"};
            // This scales encoder counts, at 2^32 per turn, to arcseconds; 2^32 / 1,296,000 is
            // about 3314 counts per arcsecond.
            double convert = (360.0 * 3600.0 / 4294967296.0);
			for (int i=0; i<4; i++)
			{
				cw.AddSection(1, sname[i], "sec");
				for (int j=0; j<np; j++)
					cw.Write((float)(stat[j, i] * convert));
			}
            cw.Close();
            // The caller receives the raw counts, not the converted values.
            return stat;
		}
	}
}
