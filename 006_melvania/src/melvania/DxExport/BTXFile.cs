/*
 * Reads a sectioned binary file of point records whose 256-byte header begins with one of two
 * signatures. It rewrites the file in another record layout, can thin each section by an integer
 * factor, and fills in color fields. The constructor parses the header and leaves its reader
 * positioned at the first section, and ExportBTX consumes that stream, so one instance supports
 * one export. Colors come from a GetColorFromPoint: ColorByPic samples a bitmap by each point's
 * direction, and ColorFromAmp turns an amplitude into gray. HDRColorConvertor maps between 8-bit
 * channel values and a scale offset by 4096.
 */
using System;
using System.Collections.Generic;
using System.IO;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.DxExport
{
    /// <summary>
    /// Codes passed as _fmt to ExportBTX; the value 2 is also compared against the version byte
    /// read from a file header.
    /// </summary>
    public class BTXFormat
    {
        public const Int32 V2 = 2;
        public const Int32 V3_NC = 3;
        public const Int32 V3_RGB = 4;
        public const Int32 V3_HDR = 5;
    }

    public class BTXFile
    {
        /// <summary>
        /// The 64 header words as read, or null when the signature is not recognised.
        /// </summary>
        private Int32[] m_Header;
        private BinaryReader m_br;
        private int m_nsect;
        private int m_fmt;
        /// <summary>
        /// Byte offsets, inside one input record, of the adjusted amplitude, an 8-bit color triple
        /// and three 16-bit color values; zero means the field is absent.
        /// </summary>
        private int m_adj;
        private int m_rgb;
        private int m_hdr;
        /// <summary>
        /// Header word 3, handed to the color source as its or argument; ColorByPic permutes axes
        /// when it is 12.
        /// </summary>
        private int m_or;

        private int NSect { get { return m_Header[1];} }
        private int Format { get { return m_fmt; } }

        public bool IsOpen { get { return m_br!=null; } }

        /// <summary>
        /// Reads exactly 256 header bytes, so the reader is left on the first section header, where
        /// ExportBTX expects it; an unknown signature leaves IsOpen false.
        /// </summary>
        public unsafe BTXFile(string _fname)
        {
            m_br = new BinaryReader(new FileStream(_fname, FileMode.Open, FileAccess.Read));
            m_Header = new Int32[64];
            for (int i = 0; i < 64; i++) m_Header[i] = m_br.ReadInt32();

            switch (m_Header[0])
            {
                case 0x2585442:
                case 0x3585442:
                    m_nsect = m_Header[1];
                    // The version is the top byte, e.g. 0x3585442 >> 24 = 3.
                    m_fmt = m_Header[0] >> 24;
                    m_or = m_Header[3];
                    if (m_fmt >= 3)
                    {
                        fixed (int* pi = m_Header)
                        {
                            // Bytes 50 to 52 are bytes 2 to 4 of header word 12 (word 12 starts at
                            // byte 48), in the platform byte order.
                            byte* pb = (byte*)pi;
                            m_adj = pb[48 + 2];
                            m_rgb = pb[48 + 3];
                            m_hdr = pb[48 + 4];
                        }
                    }
                    break;
                default:
                    m_br = null;
                    m_Header = null;
                    break;
            }
        }

        /// <summary>
        /// Case-insensitive suffix test on the name only; the file contents are not checked.
        /// </summary>
        public static bool IsBTX(String _fn)
        {
            if (_fn == null) return false;
            _fn=_fn.ToLower();
            return _fn.EndsWith("btx");
        }

        public static List<MarkerAA> ReadMarkersFromBTX(String fn)
        {
            var fs = new FileStream(fn, FileMode.Open,FileAccess.Read);
            long flen = fs.Length;
            var br = new BinaryReader(fs);
            // Bytes 0x38 to 0x3F of the header hold a 64-bit offset to the marker block.
            fs.Seek(0x38, SeekOrigin.Begin);
            long offM = br.ReadInt64();
            if (offM <= 0 || offM >= flen - 4) 
            {
                fs.Close();
                return null;
            }
            fs.Seek(offM, SeekOrigin.Begin);
            int nm = br.ReadInt32();
            // Rejects a non-positive count, or one that passes the end of the file when added to
            // the offset; the stream is then handed on positioned just past the count.
            if (nm <= 0 || offM + nm > flen) 
            {
                fs.Close();
                return null;
            }
            var mrk= MarkerIO.ReadFileBin(fs);
            fs.Close();
            return mrk;
        }

        /// <summary>
        /// The record must reach every field ExportBTX reads. The base is 16 bytes for V2 and 18
        /// otherwise, since the amplitude is an Int16 at byte 16. For an offset of 18, the adjusted
        /// Int16 needs 20 bytes and the three HDR Int16s need (9+3)*2 = 24.
        /// </summary>
        private bool RecordHoldsFields(int recBytes)
        {
            if (recBytes < ((Format == BTXFormat.V2) ? 16 : 18)) return false;
            if (m_adj != 0 && (m_adj / 2 + 1) * 2 > recBytes) return false;
            if (m_rgb != 0 && m_rgb + 3 > recBytes) return false;
            if (m_hdr != 0 && (m_hdr / 2 + 3) * 2 > recBytes) return false;
            return true;
        }

        /// <summary>
        /// Copies the header with a new signature and layout word, then processes each section in
        /// buffered chunks of lines. Only every _decm-th line and every _decm-th point in a line
        /// are kept, and each kept record is rebuilt in the target layout. Any exception returns
        /// false and deletes the partial output.
        /// </summary>
        public unsafe bool ExportBTX(string _fname,int _fmt, GetColorFromPoint cvt, int _decm, melvania.lib.Gen.IProgress ip)
        {
            int[] h = (int[])m_Header.Clone();
            // The version byte is ORed in below: 33554432 is 2<<24 and 50331648 is 3<<24, which
            // the constructor reads back as 2 or 3.
            int fl = 0x585442;
            int l0 = 0;
            int l1 = 0;
            // Ints per output record: 4 (16 bytes) for V2, 5 for V3_NC and 6 for V3_HDR and
            // V3_RGB.
            int lpt = 4;
            if (_fmt == BTXFormat.V2)
            {
                fl |= 33554432;
            }
            else if (_fmt == BTXFormat.V3_HDR)
            {
                fl |= 50331648;
                l0 = 0x1018;
                l1 = 0x12;
                lpt = 6;
            }
            else if (_fmt == BTXFormat.V3_NC)
            {
                fl |= 50331648;
                l0 = 0x121014;
                lpt = 5;
            }
            else if (_fmt == BTXFormat.V3_RGB)
            {
                fl |= 50331648;
                l0 = 0x14121018;
                lpt = 6;
            }
            h[0] = fl;
            // The constructor reads word 12's low byte as the record size and its bytes 2 to 4 as
            // field offsets; V2 leaves both words zero.
            h[12] = l0;
            h[13] = l1;
            // Words 4 and 5 are scaled by the decimation factor, as are words 4 and 5 of each
            // section header.
            h[4] *= _decm;
            h[5] *= _decm;
            int[] hs=new int[16];
            // Input buffer of 32,000,000 ints (128 MB); the lines of a section are read in chunks
            // that fit in it.
            int nl = 32000000;
            int[] am = new int[nl];
            // Ints per input record: 4 for V2, otherwise the record byte size in word 12's low
            // byte divided by 4, e.g. 24 gives 6.
            int npl0 = ((Format == 2) ? 4 : (m_Header[12] & 0xff)/4);
            if (!RecordHoldsFields(npl0 * 4)) return false;
            // The most records the buffer holds; it bounds the points per line and sizes the
            // output buffer.
            int npls = nl / npl0;
            int[] lp = new int[npls * lpt];
            BinaryWriter bw = null;
            try
            {
                bw = new BinaryWriter(new FileStream(_fname, FileMode.Create, FileAccess.Write));
                int i;
                for (i = 0; i < 64; i++) bw.Write(h[i]);
                int nt = 0;
                if (ip != null) ip.ProgressMax = NSect;
                for (i = 0; i < NSect; i++)
                {
                    if (ip!=null) ip.SetProgress(i);
                    int j;
                    // In each 16-word section header, word 6 counts lines and word 7 counts
                    // records per line.
                    for (j = 0; j < 16; j++) hs[j] = m_br.ReadInt32();
                    int _nl = hs[6];
                    int _npls = hs[7];
                    if (_nl < 0 || _npls <= 0 || _npls > npls)
                        throw new InvalidDataException("BTX section size not supported");
                    int nl1 = (_nl + _decm - 1) / _decm;
                    hs[6] = nl1;
                    int npl1 = (_npls + _decm - 1) / _decm;
                    hs[7] = npl1;
                    hs[4] *= _decm;
                    hs[5] *= _decm;
                    // The first 8 bytes become the section's byte length, e.g. 64 + 24*4*4 = 448
                    // for 6-int records on 4 lines of 4 points.
                    fixed (int*pi=hs)
                    {
                        *(long*)pi = 64L + (long)(lpt * 4) * nl1 * npl1;
                    }
                    // Remembered so word 2 (byte +8) can be patched with the count of non-empty
                    // points.
                    long _pbw = bw.BaseStream.Position;
                    int nnt = 0;
                    for (int k=0;k<16;k++) bw.Write(hs[k]);
                    // Whole lines per chunk, rounded down to a multiple of _decm so each chunk
                    // starts on a kept line; e.g. 5,333,333 records per buffer with 1000 per line
                    // and _decm 3 gives 5333, then 5331.
                    int _npl = npls / _npls / _decm * _decm;
                    if (_npl <= 0)
                        throw new InvalidDataException("BTX section size not supported");
                    do
                    {
                        // The last chunk may hold fewer lines.
                        int ntl = Math.Min(_nl, _npl);
                        int _nnpl = (ntl + _decm - 1) / _decm;
                        fixed (int* pam = am)
                        {
                            fixed(int* plp=lp)
                            {
                                // Every record of the chunk is read, including the dropped ones,
                                // to keep the reader aligned.
                                for (int l = 0; l < ntl * _npls * npl0; l++)
                                    pam[l] = m_br.ReadInt32();

                                for (int l = 0; l < _nnpl; l++)
                                    for (int npli = 0; npli < npl1; npli++)
                                    {
                                        // Input index of point npli*_decm on line l*_decm of the
                                        // chunk; the output index packs the kept records densely.
                                        int nplr = (l * _npls + npli) * _decm * npl0;
                                        int nplw = (l * npl1 + npli) * lpt;
                                        // A point with X, Y and Z all zero is not counted.
                                        if (pam[nplr] !=0 || pam[nplr+1]!=0 || pam[nplr+2]!=0) nnt++;
                                        // The first 16 bytes (X, Y, Z and a fourth word) are
                                        // copied unchanged.
                                        for(int k=0;k<4;k++)
                                        plp[nplw + k] = pam[nplr + k];
                                        if (_fmt == BTXFormat.V2)
                                        {
                                            // From a V3 input, the Int16 at byte 16 replaces bytes
                                            // 14 to 15 of the V2 record.
                                            if (Format != BTXFormat.V2) *(Int16*)((byte*)(plp + nplw) + 14) = *(Int16*)((byte*)(pam + nplr) + 16);
                                        }
                                        else
                                        {
                                            int amp=0, adj=0,amh=0,ama=0,amr=0;
                                            if (Format == BTXFormat.V2)
                                            {
                                                // A V2 input carries its amplitude in bytes 14 to
                                                // 15, and that value also serves as the adjusted
                                                // one.
                                                adj = amp = *(Int16*)((byte*)(pam + nplr) + 14);
                                            }
                                            else
                                            {
                                                amp = *(Int16*)((byte*)(pam + nplr) + 16);
                                                adj = amp;
                                                if (m_adj != 0) adj = ((Int16*)(pam + nplr))[m_adj / 2];
                                                if (m_rgb != 0)
                                                {
                                                    // Byte m_rgb+2 goes to amh, which is passed as the r
                                                    // argument to GetHDRColor; m_rgb itself feeds amr,
                                                    // passed as b.
                                                    amh = HDRColorConvertor.RGB2HDR(((byte*)(pam + nplr))[m_rgb + 2]);
                                                    ama = HDRColorConvertor.RGB2HDR(((byte*)(pam + nplr))[m_rgb + 1]);
                                                    amr = HDRColorConvertor.RGB2HDR(((byte*)(pam + nplr))[m_rgb]);
                                                }
                                                if (m_hdr != 0)
                                                {
                                                    // When both are present, the HDR values replace the
                                                    // ones taken from the 8-bit triple.
                                                    amh = ((Int16*)(pam + nplr))[m_hdr / 2 + 2];
                                                    ama = ((Int16*)(pam + nplr))[m_hdr / 2 + 1];
                                                    amr = ((Int16*)(pam + nplr))[m_hdr / 2];
                                                }
                                            }
                                            int X = pam[nplr + 0];
                                            int Y = pam[nplr + 1];
                                            int Z = pam[nplr + 2];
                                            // Word 4 packs the amplitude in its low half and the
                                            // adjusted value in its high half.
                                            if (_fmt == BTXFormat.V3_NC) plp[nplw + 4] = (amp + (adj << 16));
                                            else
                                            {
                                                // The color source overwrites the three values;
                                                // ColorByPic ignores them and ColorFromAmp uses only
                                                // adj.
                                                cvt.GetHDRColor(X, Y, Z, m_or, adj, ref amh, ref ama, ref amr);
                                                // The HDR layout stores the amplitude at byte 16,
                                                // then amr, ama and amh as Int16s at bytes 18, 20
                                                // and 22.
                                                if (_fmt == BTXFormat.V3_HDR)
                                                {
                                                    *(Int16*)((byte*)(plp + nplw) + 16) = (Int16)amp;
                                                    *(Int16*)((byte*)(plp + nplw) + 18) = (Int16)amr;
                                                    *(Int16*)((byte*)(plp + nplw) + 20) = (Int16)ama;
                                                    *(Int16*)((byte*)(plp + nplw) + 22) = (Int16)amh;
                                                }
                                                else
                                                {
                                                    // The RGB layout keeps the packed amplitudes and
                                                    // stores 8-bit channels at bytes 20 to 22.
                                                    plp[nplw + 4] = amp + (adj << 16);
                                                    *((byte*)(plp + nplw) + 20) = HDRColorConvertor.HDR2RGB(amr);
                                                    *((byte*)(plp + nplw) + 21) = HDRColorConvertor.HDR2RGB(ama);
                                                    *((byte*)(plp + nplw) + 22) = HDRColorConvertor.HDR2RGB(amh);
                                                }
                                            }
                                        }
                                    }
                                // Only the kept lines of this chunk are written.
                                for (int l = 0; l < _nnpl * npl1 * lpt; l++)
                                    bw.Write(plp[l]);
                            }
                        }
                        _nl -= ntl;
                    } while (_nl != 0);
                    // The section's word 2 gets the non-empty count only when decimating;
                    // otherwise the copied value stays.
                    if (_decm != 1)
                    {
                        long pewsav = bw.BaseStream.Position;
                        bw.BaseStream.Seek(_pbw + 8, SeekOrigin.Begin);
                        bw.Write(nnt);
                        bw.BaseStream.Seek(pewsav, SeekOrigin.Begin);
                    }
                    nt += nnt;
                }
                // Header word 2 is patched with the total the same way.
                if (_decm != 1)
                {
                    long pewsav = bw.BaseStream.Position;
                    bw.BaseStream.Seek(8, SeekOrigin.Begin);
                    bw.Write(nt);
                    bw.BaseStream.Seek(pewsav, SeekOrigin.Begin);
                }
                bw.Close();
                return true;
            }
            catch
            {
                // The partial output is removed on every failure, including unsupported section
                // sizes.
                if (bw != null) { bw.Close();File.Delete(_fname);}
                return false;
            }
        }
    }

    public class ColorByPic : GetColorFromPoint, IDisposable
    {
        private System.Drawing.Bitmap m_bmp;
        private int m_NX, m_NY;
        private bool m_Open;
        private bool m_trans;
        private Matr m_matr = Matr.Identity;

        /// <summary>
        /// If the bitmap cannot be loaded, IsOpen stays false and the size stays 0.
        /// </summary>
        public ColorByPic(string _fname)
        {
			try
			{
				m_bmp = new System.Drawing.Bitmap(_fname);
			}
			catch
			{
				return;
			}
			m_Open = true;
            m_NX = m_bmp.Width;
            m_NY = m_bmp.Height;
        }

        /// <summary>
        /// Each point is transformed by this matrix before its direction is taken.
        /// </summary>
        public ColorByPic(string _fname, Matr _matr):this(_fname) 
        {
            m_matr = _matr;
            m_trans = true;
        }

        public bool IsOpen { get { return m_Open; } }

        public void GetHDRColor(int x, int y, int z, int or, int am, ref int r, ref int g, ref int b)
        {
            // With or 12, the axes are permuted so that the new x is y, the new y is z and the new
            // z is x.
            if (or == 12)
            {
                int x1 = y; y = z; z = x; x = x1;
            }
            float fx, fy, fz;
            if (m_trans)
            {
                VD3 p = new VD3(x, y, z);
                p = m_matr.Apply(ref p);
                fx = (float)p.X;
                fy = (float)p.Y;
                fz = (float)p.Z;
            }
            else
            {
                fx = x; fy = y; fz = z;
            }
            // Column from the azimuth of (-fx, -fy) scaled to the width, with negatives wrapped:
            // for (1, 0, 0), atan2(-1, 0) = -π/2 gives -NX/4, then 3NX/4.
            int hi = (int)(Math.Atan2(-fx, -fy) * m_NX /2/ Math.PI);
            // Row from the elevation: the horizon maps to NX/4, straight up to 0 and straight down
            // to NX/2, clamped to the image height.
            int vi = (int)(m_NX / 4 * (1 - Math.Atan(fz / Math.Sqrt(fx * fx + fy * fy)) * 2 / Math.PI));
            if (hi < 0) hi += m_NX;
            if (vi < 0) vi = 0;
            if(vi>=m_NY)vi=m_NY-1;
            System.Drawing.Color c=m_bmp.GetPixel(hi, vi);
            r=HDRColorConvertor.RGB2HDR(c.R);
            g=HDRColorConvertor.RGB2HDR(c.G);
            b=HDRColorConvertor.RGB2HDR(c.B);
        }

        public void Dispose()
        {
            if (m_bmp != null) { m_bmp.Dispose(); m_bmp = null; }
        }
    }

    public class ColorFromAmp : GetColorFromPoint, IDisposable
    {
        public void GetHDRColor(int x, int y, int z, int or, int am, ref int r, ref int g, ref int b)
        {
            // The gray level comes from the adjusted amplitude that ExportBTX passes as am.
            r = g = b = HDRColorConvertor.Amp2HDR(am);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// On this scale, 4096 maps to 0 and 4096+8192 to 255, with a square law between them.
    /// </summary>
    public class HDRColorConvertor
    {
        static byte[] m_HDR2RGB;
        static int[] m_RGB2HDR;

        static HDRColorConvertor()
        {
            m_HDR2RGB = new byte[8192];
            for (int i = 0; i < 8192; i++)
                m_HDR2RGB[i] = (byte)Math.Round(255 * Math.Sqrt(i / 8192.0));
            m_RGB2HDR = new int[256];
            for (int i = 0; i < 256; i++)
            {
                double v=(i/255.0);
                // For example, 255 gives 12288 and 128 gives about 0.252*8192 + 4096, which is
                // 6160.
                m_RGB2HDR[i] = (int)Math.Round(v*v*8192.0 + 4096);
            }
        }

        public static byte HDR2RGB(int h)
        {
            int ret;
 	        // Values below 4096 give 0, and values at or above 12288 give 255.
 	        if (h >= 4096)  
            {
                if (h < 4096 + 8192)
                    ret = m_HDR2RGB[h - 4096];
                else ret = 255;
            }
            else ret = 0;
            return (byte)ret;
        }

        public static int RGB2HDR(int h)
        {
            // Out-of-range inputs clamp to the ends of the scale.
            if (h < 0) return 4096;
            if (h < 256) return m_RGB2HDR[h];
            return 4096 + 8192;
        }

        public static int Amp2HDR(int h)
        {
            // The amplitude is divided by 32767 and squared, so 32767 gives 12288, 0 gives 4096,
            // and a negative amplitude maps like its absolute value.
            double x = h / (double)Int16.MaxValue;
            return (int)Math.Round(x * x * 8192 + 4096);
        }
    }
}
