/*
 * Writes interpolated scan points into one rectangular part of a shared RSPadM. The "A" amplitude
 * bed, the "D" distance bed and one bit-mask bed per MFMakePictureParams.BitMasks entry are
 * fetched once in the constructor. Local indices are turned into grid cells, mirrored when the
 * SubPicture pans or runs backward. CreateInterpolator builds an MFInterp2D over the part with
 * this object as its point sink, and that interpolator then calls PutADPoint. DoClose hands the
 * filled RSPadM to the IResultContainer set by SetProc, unless Abort cleared it first.
 * FillHorZeroes is a separate helper that closes short runs of zero amplitude along rows.
 */
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Набор точек (пока вручную построенный и занимающий много места)
    /// преобразуем в компактное разбиение.
    ///
    /// Строим P-пространство из двух файлов K-пространства: амплитуд и дистанций
    /// В типичном случае эта штука не позволяет размыть границы объектов
    /// </summary>
    public class MFCreatePartRSP : MFCollectInterpolatedPoints
    {
        /// <summary>
        /// A gap of up to MaxGap columns between non-zero amplitudes is filled, so at most 4 zero
        /// cells in a row.
        /// </summary>
        private const int MaxGap = 5; // maximal gap in array records for which results will be interpolated 
        private RSPadM rsp;
        private SubPicture spic;
        private IAmpCorrector m_iac;
        private MFGetPointFunc m_func;

        private MemS m_A;
        private MemI m_D;
        private BitMask[] m_Flags;
        private int nflags;

        /// <summary>
        /// NX and NY are the part size, and GNX and GNY the whole grid size.
        /// </summary>
        private int NX,NY;             // resulting array size
        private int GNX,GNY;             // resulting array size
        private IResultContainer m_proc;

        /// <summary>
        /// X0/Y0 is the grid cell that local index 0 maps to, and DX/DY is +1 or -1.
        /// </summary>
        private int X0,Y0;  // starting position       
        private int DX,DY;  // step values (always positive)

        public MFCreatePartRSP(RSPadM _rsp,SubPicture _spic,IAmpCorrector _iac,MFGetPointFunc _func)
        {
            rsp = _rsp;
            spic = _spic;
            m_iac = _iac;
            m_func = _func;
            NX = spic.Part.NX;
            NY = spic.Part.NY;
            GNX = rsp.Grid.NX;
            GNY = rsp.Grid.NY;

            // Bit i of a point's flags maps to the mask named BitMasks[i]; a mask that the bed set
            // lacks stays null and is skipped.
            nflags = MFMakePictureParams.BitMasks.Length;

            m_A = (MemS)rsp.GetBedArray("A");
            m_D = (MemI)rsp.GetBedArray("D");
            m_Flags = new BitMask[nflags];
            for (int i = 0; i < nflags; i++)
                m_Flags[i] = rsp.GetBedBitMask(MFMakePictureParams.BitMasks[i]);

            DX = 1;
            X0 = spic.X0;
            // With panning inverted, local column 0 maps to the right edge: X0=100 and NX=50 put
            // ix 0 at 149 and ix 49 at 100.
            if (spic.InvPan)
            {
                X0 = spic.X0 + NX - 1;
                DX = -1;
            }
            DY = 1;
            Y0 = spic.Y0;
            if (spic.RevDir)
            {
                Y0 = spic.Y0 + NY - 1;
                DY = -1;
            }
        }

        public void SetProc(IResultContainer proc)
        {
            m_proc = proc;
        }

        public MFInterp2D CreateInterpolator(SphericalResolution hres,
          SphericalResolution vres)
        {
            // calculate A-res grid based on spic directions and P-res grid

            double a0;
            // For mirrored axes the interpolator origin is the negated coordinate of the last
            // cell, so its increasing index runs opposite to the grid.
            if (spic.InvPan)
                a0 = -spic.Part.XGrid.IToD(NX - 1);
            else
                a0 = spic.Part.X0;
            double b0;
            if (spic.RevDir)
                b0 = -spic.Part.YGrid.IToD(NY - 1);
            else
                b0 = spic.Part.Y0;
            double ar = spic.Part.DX;
            double br = spic.Part.DY;
            return (new MFInterp2D(a0,b0,ar,br,NX,NY,false,
              hres.UnitsPerPoint * 4.0,
              vres.UnitsPerPoint * 4.0,
              true,this));
        }

        /// <summary>
        /// Добавить точку
        /// </summary>
        public override void PutADPoint(int ax, int ay, int ix, int iy, int flg, double am, double dis)
        {
            // Bounds are checked on local indices, before they are mapped into the grid.
            if (ix < 0 || ix >= NX || iy < 0 || iy >= NY)
                return;

            int idis = (int)dis;
            int iidis = idis;
            // A point counts as moveable when neither flag value 4 nor 32 is set; this is passed
            // to m_func, which may replace the distance stored in D.
            bool moveable = (flg & (4 | 32)) == 0;
            if (m_func != null)
                iidis = m_func(ax,ay,iidis,moveable);

            ix = X0 + ix * DX;
            iy = Y0 + iy * DY;

            // Amplitude is divided by 65536 to fit a short: am=3276800 stores 50.
            m_A[ix,iy] = (short)(am / 65536);
            // The D bed can be missing, and then only amplitude and masks are written.
            if (m_D != null)
                m_D[ix,iy] = iidis;
            for (int i = 0; i < nflags; i++)
                if (m_Flags[i] != null)
                    if ((flg & (1 << i)) != 0) // Bit[i]=1
                        m_Flags[i].SetBit(ix,iy);

            // Хоть кривизну можно наложить на полученный массив, лучше воспользоваться RSP, понимающим
            // такие вещи в нативном виде
            if (m_iac != null)
            {
                // The corrector gets the distance from before m_func, and its result overwrites
                // the uncorrected amplitude written above.
                int adam = m_iac.GetAdjustedAmplitude(idis,(int)am);
                m_A[ix,iy] = (short)(adam / 65536);
            }
        }

        public override void DoClose()
        {
            LogWin.Default.Log.WriteLine("MFCreatePartRSP - closing");
            if (m_proc != null)
                m_proc.EndProcess(rsp);
        }

        public override void Abort()
        {
            // With m_proc cleared, a later DoClose does not pass the result on.
            if (m_proc != null)
                m_proc = null;
        }

        /// <summary>
        /// Zero is treated as an empty cell; leading and trailing zeros in a row, and gaps longer
        /// than MaxGap, stay zero.
        /// </summary>
        public static void FillHorZeroes(MemS Amp,int NX,int NY)
        {
            for (int yy0 = 0; yy0 < NY; yy0++)
            {
                int xx0 = -1; int aa0 = 0;
                for (int xx1 = 0; xx1 < NX; xx1++)
                {
                    int aa1 = Amp[xx1,yy0];
                    if (aa1 < 0)
                        throw new System.Exception("Error: negative amplitude in FillHorZeroes");
                    if (aa1 != 0)
                    {
                        // Interpolates only when a previous non-zero cell exists, lies within
                        // MaxGap columns and is not directly adjacent.
                        if (xx0 >= 0 && xx0 >= xx1 - MaxGap && xx0 != xx1 - 1)
                        {
                            // Linear fill: 10,0,0,0,30 gives a slope of 5 and fills 15, 20, 25.
                            double q = (double)(aa1 - aa0) / (double)(xx1 - xx0);
                            for (int j = xx0 + 1; j < xx1; j++)
                            {
                                short q0 = (short)(aa0 + q * (j - xx0));
                                if (q0 < 0)
                                    throw new System.Exception("Error: negative amplitude generated in FillHorZeroes");
                                Amp[j,yy0] = q0;
                            }
                        }
                        xx0 = xx1; aa0 = aa1;
                    }
                }
            }
        }
    }
}
