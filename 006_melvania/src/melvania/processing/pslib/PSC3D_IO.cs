/*
 * Holds the per-pass state of a scan and the layout of each section in it. PSC3DPass takes its
 * frequency range from the parent's ray info and receives crosstalk through SetXT. Its Sects array
 * and NSect must be filled before Close is called. Close records the pass start, derives the
 * vertical direction from the tilt records and, when the deflector has a marker, realigns marker
 * returns before logging marker statistics. PSSectItem stores raw fixed-point section fields and
 * converts them only when printing.
 */
using melvania.lib.ProtocolBuffers;
using norlania.lib;
using norlania.lib.math;
using melvania.lib.Gen;
using System.IO;

namespace melvania.processing.pslib
{
    class PSC3DPass
    {
        PSC3DFile m_parent;		// Link to top level file
        int m_npass;			// The pass number, must agree with rayinfo

        internal int Freq0, NFreq;
        internal long StartPos;
        internal int NSect;
        internal PSSectItem[] Sects;
        internal PSXTInfo[] XTalk;
        /// <summary>
        /// With TY set to 1, a pass without tilt statistics keeps the vertical direction (0,1,0).
        /// </summary>
        internal double TX, TZ, TY = 1;

        /// <param name="_parent"> Parent file</param>
        /// <param name="_np"> 0-based pass number (matches Phase unit for PhaseCorrector)</param>
        internal PSC3DPass(PSC3DFile _parent, int _np)
        {
            m_parent = _parent; m_npass = _np;
            // The out value Freq0 is the first global frequency index of this pass; the
            // pass-relative index 0..NFreq-1 is added to it.
            NFreq = m_parent.Rays.FreqsForPass(_np, out Freq0);

            XTalk = new PSXTInfo[NFreq];
        }


        /// <summary>
        /// Here nf is pass-relative, and the values are 16.16 fixed point, as Print divides them by
        /// 65536.
        /// </summary>
        internal void SetXT(int nf, int xtx, int xty, int xtd)
        {
            XTalk[nf].XTX = xtx;
            XTalk[nf].XTY = xty;
            XTalk[nf].VarXT = xtd;
        }


        internal void Close()
        {
            // Sects[0] is read below, so an empty pass leaves StartPos at 0 and does nothing else.
            if (NSect == 0) return;

            StartPos = Sects[0].Pos;

            // Calculate Up direction
            GetTiltInfo(LogWin.Default.LogMaint);

            // Find any marker returns in the b-file and align them properly in the Sects array
            if (m_parent.Rays.Defl.HasMarker)
            {
                // The marker returns are aligned first because GetMarkerInfo computes its
                // statistics from the reordered Sects.
                PSReflMarker.ImproveMap(Sects, NFreq);
                GetMarkerInfo(LogWin.Default.LogMaint);
            }
        }


        PSMarkerStat[] GetMarkerInfo(TextWriter _tw)
        {

            PSMarkerStat[] mkr = new PSMarkerStat[NFreq];
            for (int i = 0; i < NFreq; i++)
            {
                PSFCorr fc = m_parent.Rays.GetFCorr(Freq0 + i);
                mkr[i] = PSReflMarker.GetInfo(Sects, i, NFreq, fc);
                // A null statistic for a frequency is kept in the result but not printed.
                if (_tw != null && mkr[i] != null) mkr[i].Print(_tw, fc.Name);
            }
            return mkr;
        }

        void GetTiltInfo(TextWriter _tw)
        {
            PSTiltStat ts = PSTilt.GetTiltStat(Sects, m_parent.Rays);
            if (ts == null)
            {
                if (_tw != null) _tw.WriteLine("No Tilt info");
                return;
            }

            // The density is the product of the horizontal and vertical points per degree, negated
            // when the pan is inverted.
            ts.SetDens(m_parent.GetHeader().GetHRes().PPD * m_parent.GetHeader().GetVRes().PPD * (m_parent.Rays.Defl.IsPanInverted ? -1 : 1));
            // The tilt vector is remapped into the scanner axes: TX = -V.Y, TY = V.Z, TZ = -V.X.
            TX = -ts.V.Y;
            TY = ts.V.Z;
            TZ = -ts.V.X;

            if (_tw != null)
                ts.Print(_tw);
        }

        internal void Print(TextWriter _tw)
        {
            _tw.WriteLine("Pass {0}: Start={1:X}, NSect={2}", m_npass, StartPos, NSect);
            string xt = "XTalk:";
            for (int i = 0; i < NFreq; i++)
                xt += string.Format(" [{0:F2},{1:F2},{2:F2}]", XTalk[i].XTX / 65536.0, XTalk[i].XTY / 65536.0, XTalk[i].VarXT / 65536.0);
            _tw.WriteLine(xt);
            _tw.WriteLine("Vertical Direction: ({0:F6},{1:F6},{2:F6})", TX, TY, TZ);
            for (int i = 0; i < NSect; i++)
                Sects[i].Print(i, NFreq, _tw);
        }
    }
    /// <summary>
    /// Describes a file section in terms of the mirrors, marker, and tilt
    /// information, for use in processing certain C3D types.
    /// </summary>
    class PSSectItem
    {
        /// <summary>Format Constant: number of values in an embedded tilt record</summary>
        internal const int TILT_REC_LEN = 4;
        /// <summary>
        /// At 524288 units per degree, one arcsecond is about 145.6 tilt units.
        /// </summary>
        private const double TILT_UNITS_PER_ARCSEC = 524288.0 / 3600.0;
        private const double TILT_TEMP_COEFF = 200.0;

        internal long Pos;
        internal int Tag;
        internal int Len;
        internal int NPts;
        internal int NZPass;		// Off-center passes
        internal int WLen;
        internal int MirrStart;		// The encoder counts for the full section
        internal int MirrEnd;
        internal int PanMin;
        internal int PanMax;
        internal bool StartInsideMarker;
        internal int[] MarkerInfo;	// {npt, {amp i, phi i},... }
        internal int[] TiltInfo;	// { pan, tx, ty, temp,...}

        internal void Print(int ns, int nf, TextWriter _tw)
        {
			_tw.WriteLine("Sect {0}: Pos={1:X}, Tag={2}, Len={3:X}, NPts={4}, NZPass={5}",
				ns, Pos, Tag, Len, NPts, NZPass);

			// Encoder counts use 2^32 per full turn; for example, 2^30 prints as 90.000.
			double enca = 360.0/4294967296.0;
			_tw.WriteLine("Mirror: {0:F3} to {1:F3} Pan: {2:F3} to {3:F3}", 
				MirrStart * enca , MirrEnd*enca, PanMin *enca, PanMax*enca);

            if (MarkerInfo != null)
            {
                string smpr = string.Format("Marker: npt={0}:", MarkerInfo[0]);
                // Index 0 holds the point count, followed by nf pairs of amplitude (16.16) and
                // phase (fraction of 2^32).
                for (int i = 0; i < 2 * nf; i += 2)
                    smpr += string.Format(" ({0:F2},{1:F5})", MarkerInfo[1 + i] / 65536.0, MarkerInfo[2 + i] / 4294967296.0);

                _tw.WriteLine(smpr);
            }

            if (TiltInfo != null)
            {
                // The values are read in records of four: pan (encoder counts), TX, TY and
                // temperature.
                for (int i = 0; i < TiltInfo.Length; i += 4)
                    _tw.WriteLine("Tilt: Pan={0:F3}, TX={1:F2}, TY={2:F2}, Temp={3:F2}",
						TiltInfo[i + 0]/ (4294967296.0 / 360.0), TiltInfo[i + 1] / TILT_UNITS_PER_ARCSEC, TiltInfo[i + 2] / TILT_UNITS_PER_ARCSEC, TiltInfo[i + 3] / TILT_TEMP_COEFF);
            }
        }
    }
}
