/*
 * Builds a triangle mesh from interpolated scan points, one part per angular region, and writes
 * all the parts into one binary file. Each MFCreatePartMesh keeps a grid of amplitude, distance
 * and angles filled by PutADPoint. In DoClose it links neighbouring cells into triangles where
 * their distances agree, converts the cells in use to 3D points, and hands them to the shared
 * MFCreateMesh. MFCreateMesh sizes its arrays from the RegisterPart count at the first AddPart, so
 * SetProcessor has to be called for every part before any part closes. Each part's face indices
 * are offset by the vertices already added, and the file is saved when the count reaches zero.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Gen = melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    public abstract class MFCollectInterpolatedPoints : MFProcess
    {
        public abstract void PutADPoint(int ax, int ay, int ix, int iy, int flg, double am, double dis);
        public abstract void Abort();
    }

    public class MFCreatePartMesh : MFCollectInterpolatedPoints
    {
        int NX, NY, X0, Y0;
        double dx;
		IRayDeflector defl;
        MFMakeMeshParams pars;
        MFCreateMesh proc;
        short[,] A;
		int[,] D, AX, AY, Map;
		bool qRevFace;

		public MFCreatePartMesh(int[] angles, double dres, bool useJoin,
            MFMakeMeshParams _pars, RayInfoEx rays)
        {
            X0 = angles[0]; Y0 = angles[2];
            // The grid size is the unsigned angle span divided by the resolution; for example, a
            // span of 1000 at dres 10 gives 100 cells.
            NX = (int)((uint)(angles[1] - X0) / dres);
            NY = (int)((uint)(angles[3] - Y0) / dres); dx = dres;
            pars = _pars;
			defl = rays.Deflector;
			// Face winding is reversed when the middle vertical angle, taken as unsigned, is at or
			// above 0x80000000, and flipped again when the deflector reports an inverted pan.
			qRevFace = ((uint)(Y0 + (int)((uint)(angles[3] - Y0) / 2)) >= 0x80000000);
			if (defl.IsPanInverted()) qRevFace = !qRevFace;
			A = new short[NX, NY]; D = new int[NX, NY];
            AX = new int[NX, NY]; AY = new int[NX, NY]; Map = new int[NX, NY];
        }

        public MFInterp2D CreateInterpolator(SphericalResolution hres, SphericalResolution vres)
        { return new MFInterp2D(X0, Y0, dx, dx, NX, NY, true, hres.UnitsPerPoint * 4, vres.UnitsPerPoint * 4, true, this); }

        public void SetProcessor(MFCreateMesh _proc)
        {
            proc = _proc;
            proc.RegisterPart();
        }

        public override void PutADPoint(int ax, int ay, int ix, int iy, int flg, double am, double dis)
        {
            if (ix < 0 || ix >= NX || iy < 0 || iy >= NY)
                return;
			// Only points with flag bit 2 set and bit 4 clear are kept, and a later point for the
			// same cell overwrites the earlier one.
			if ((flg & 2) == 0 || (flg & 4) != 0)
                return;
            A[ix, iy] = (short)(am / 65536);
			D[ix, iy] = (int)dis;
            AX[ix, iy] = ax; AY[ix, iy] = ay;
            Map[ix, iy] = 1;
        }

        public override void DoClose()
        {
            int n = 0, m = 0;
            // rr is 5 degrees in radians; the allowed distance jump ds grows with the cell's
            // distance and with the cell size.
            double rr = 5.0 * Math.PI / 180;
            for (int i = 0; i < NX - 1; i++)
                for (int j = 0; j < NY; j++)
                {
                    if (Map[i, j] == 0 || Map[i + 1, j] == 0)
                        continue;
                    double ds = D[i, j] * dx / 683565275.5764316 / rr;
                    if (Math.Abs(D[i, j] - D[i + 1, j]) > ds)
                        continue;
                    // Rows are staggered: on odd rows the third vertex is one column to the right,
                    // and on even rows it is in the same column. A k2 equal to NX has no cell.
                    int k2 = i + (j & 1); if (k2 == NX) continue;
                    // A triangle up to row j+1 sets bit 4 on the first cell, and one down to row
                    // j-1 sets bit 8. Bit 2 marks every cell used by a face, and m counts the
                    // faces.
                    if (j + 1 < NY && Map[k2, j + 1] != 0 && Math.Abs(D[i, j] - D[k2, j + 1]) <= ds &&
                        Math.Abs(D[i + 1, j] - D[k2, j + 1]) <= ds)
                    { Map[i, j] |= 6; Map[i + 1, j] |= 2; Map[k2, j + 1] |= 2; m++; }
                    if (j > 0 && Map[k2, j - 1] != 0 && Math.Abs(D[i, j] - D[k2, j - 1]) <= ds &&
                        Math.Abs(D[i + 1, j] - D[k2, j - 1]) <= ds)
                    { Map[i, j] |= 10; Map[i + 1, j] |= 2; Map[k2, j - 1] |= 2; m++; }
                }
            // Cells with Map below 2 belong to no face and get index -1; the rest are numbered in
            // the same i-then-j order as the pass below.
            int[,] pp = new int[NX, NY];
            for (int i = 0; i < NX; i++)
                for (int j = 0; j < NY; j++)
                    if (Map[i, j] < 2)
                        pp[i, j] = -1;
                    else
                        { pp[i, j] = n; n++; }
            int[,] pts = new int[n, 3]; int[,] fcs = new int[m, 3];
            int[] col = new int[n];
            // ci and ci2 decide which of slots 1 and 2 gets which vertex, so qRevFace swaps the
            // winding.
            int ci = qRevFace ? 2 : 1, ci2 = 3 - ci;
            for (int i = 0, k = 0; i < NX; i++)
                for (int j = 0; j < NY; j++)
                    if (Map[i, j] >= 2)
                    {
                        int t = pp[i, j];
						VD3 p=defl.GetPointByFS(AX[i,j],AY[i,j],D[i,j]);
						pts[t, 0] = (int)p.X; pts[t, 1] = (int)p.Y; pts[t, 2] = (int)p.Z;
                        // The colour byte scales amplitude so that 20000 maps to 256, capped at
                        // 255; for example, A = 10000 gives 128.
                        col[t] = Math.Min(A[i, j] * 256 / 20000, 255);
                        int k2 = i + (j & 1);
                        if ((Map[i, j] & 4) != 0)
                        {
                            fcs[k, 0] = pp[i, j]; fcs[k, ci] = pp[k2, j + 1]; fcs[k, ci2] = pp[i + 1, j]; k++;
                        }
                        if ((Map[i, j] & 8) != 0)
                        {
                            fcs[k, 0] = pp[i, j]; fcs[k, ci] = pp[i + 1, j]; fcs[k, ci2] = pp[k2, j - 1]; k++;
                        }
                    }
            proc.AddPart(pts, n, fcs, m, col);
        }

        public override void Abort()
        {
            if (proc != null)
            {
                proc.Abort();
                proc = null;
            }
        }
    }

    public class MFCreateMesh
    {
        private int m_nparts, npart, curpart;
		private int[] idxstart; private int NV, NF;
		private int[] npts, nfaces; private int[][,] pts, faces;
		private int[][] col;
		private String m_filename;

		public MFCreateMesh(string fn) { m_filename = fn; }

        /// <summary>
        /// The arrays are sized from the number of parts registered so far.
        /// </summary>
        private void Init()
        {
            npart = m_nparts; curpart = 0; NV = NF = 0;
            idxstart = new int[npart]; npts = new int[npart]; nfaces = new int[npart];
            pts = new int[npart][,]; faces = new int[npart][,]; col = new int[npart][];
        }

        public void AddPart(int[,] _pts, int np, int[,] _faces, int nf, int[] _col)
        {
            if (npart == 0)
                Init();
            idxstart[curpart] = NV;
            npts[curpart] = np; nfaces[curpart] = nf; pts[curpart] = _pts; faces[curpart] = _faces;
            col[curpart] = _col;
            // Face indices are shifted in place in the caller's array to global vertex numbers;
            // for example, a part added after 100 vertices gets 100 added to each index.
            for (int i = 0; i < nf; i++)
                for (int j = 0; j < 3; j++)
                    _faces[i, j] += NV;
            NV += np; NF += nf; curpart++; m_nparts--;
            if (m_nparts == 0)
                SaveFile();
        }

        public void RegisterPart()
        { m_nparts++; }

        private void SaveFile() 
        {
            try {
                FileStream fs = File.Open(m_filename, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                // After the header come the vertex and face counts, then sections that each begin
                // with two ints, the second being the byte length (12 per vertex or face).
                bw.Write(0x0248534D); bw.Write(0); bw.Write(12);
                bw.Write(NV); bw.Write(NF); bw.Write(0xFFFFFF); bw.Write(1);
                bw.Write(NV * 12);
                for (int i = 0; i < npart; i++)
                    for (int j = 0; j < npts[i]; j++) {
                        bw.Write(pts[i][j, 0]); bw.Write(pts[i][j, 1]);
                        bw.Write(pts[i][j, 2]);
                    }
                bw.Write(2); bw.Write(NF * 12);
                for (int i = 0; i < npart; i++)
                    for (int j = 0; j < nfaces[i]; j++) {
                        bw.Write(faces[i][j, 0]); bw.Write(faces[i][j, 1]);
                        bw.Write(faces[i][j, 2]);
                    }
                // The colour section is padded to a multiple of four bytes; for example, NV = 5
                // gives last = 8 and three zero bytes.
                int last = ((NV + 3) & -4);
                bw.Write(5); bw.Write(last);
                for (int i = 0; i < npart; i++)
                    for (int j = 0; j < npts[i]; j++)
                        bw.Write((byte)col[i][j]);
                for (; last > NV; last--)
                    bw.Write((byte)0);
                bw.Close(); fs.Close();
            }
            catch (Exception ex) {
                // Any exception while writing is caught and logged here rather than propagated to
                // the caller.
                Gen.LogWin.Default.Log.WriteLine("Exception in MakeMesh: {0}", ex.Message);
                Gen.LogWin.Default.Log.Write(ex.StackTrace);
            }
        }
		internal void Abort() { }
    }
}
