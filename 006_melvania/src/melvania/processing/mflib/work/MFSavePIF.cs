/*
 * Writes scan lines into a PIF image file. On the first AddLines call, InitStream writes the
 * 512-byte header, then a data block of three floats per point preset to the invalid value, then a
 * colour block of one byte per point preset to zero. AddLines then seeks to each line's slot and
 * overwrites coordinates and colours, so lines may arrive in any order. Several producers can
 * share one writer: each RegisterParent call adds one to a count, and only the Close that brings
 * the count to zero closes the stream and passes the file name to the IResultContainer. Abort
 * closes the stream and deletes the partial file.
 */
using System;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Специальный класс, умеющий сохранять изображения в формате PIF.
    /// </summary>
    public class MFSavePIF : IMFMakeBTX
    {
        private string m_fn;
        private int NX,NY;
        /// <summary>
        /// Coordinates are divided by m_Scale before being stored as floats.
        /// </summary>
        private double m_Scale;
        /// <summary>
        /// When set, the output axes become (x, -z, y) in place of (x, y, z).
        /// </summary>
        private bool m_ZUp;
        private int OffsetDat;
        /// <summary>
        /// Offsets of the coordinate block and the colour block; both are known only after
        /// InitStream.
        /// </summary>
        private int OffsetColor;
        private FileStream m_sw;
        private float IllValue;

        /// <summary>
        /// Number of registered producers; Close finishes the file only when this drops to zero.
        /// </summary>
        private int m_NParent;

        private IResultContainer m_proc;

        /// <summary>
        /// Shared staging buffer: coordinates first, colour bytes after them; AddLines enlarges it
        /// on demand.
        /// </summary>
        private byte[] m_outbuf;
        private int m_LOutBuf;

        public MFSavePIF(int _NX,int _NY,string FName,double scale,bool ZUp)
        {
            m_fn = FName;
            NX = _NX; NY = _NY;
            m_Scale = scale;
            m_sw = null;
            m_NParent = 0;
            m_ZUp = ZUp;
        }

        private unsafe void InitStream()
        {
            /* Подготовка PIF-заголовка. */
            PIFHeader PIFHead = new PIFHeader();
            /* Описание изображения. */
            PIFHead.SetHeight(NX);//height;
            // Height is NX lines and width is NY points, matching AddLines where each line id is
            // one row of NY points; the two setters fix DataBlockLength = 12*NX*NY and
            // ColorBlockLength = NX*NY.
            PIFHead.SetWidth(NY);//width;
            PIFHead.RScale =(float)m_Scale;

            byte[] buf0 = PIFHead.Pack();
            // Pack always returns 512 bytes, so data starts at 512; NX=1000 and NY=500 put the
            // colour block at 6000512.
            OffsetDat = buf0.Length;
            OffsetColor = OffsetDat + PIFHead.DataBlockLength;
            IllValue = PIFHead.InvalidPoint;

            // 1 MiB is a multiple of 4, so the buffer holds whole floats for the invalid-value
            // fill.
            m_LOutBuf = 1024 * 1024;
            m_outbuf = new byte[m_LOutBuf];

            // Creating the file replaces any existing one, and the header is written first.
            m_sw = new FileStream(m_fn,FileMode.Create,FileAccess.Write);
            // Записать общие данные о файле
            m_sw.Write(buf0,0,512);

            fixed(byte* ptr = m_outbuf)
            
            {
                for (int i = 0; i < m_LOutBuf; i+=4)
                    *(float*)(ptr + i) = IllValue;
            
            }

            // Every coordinate starts as the invalid value, so lines never written read back as
            // invalid points.
            FillByBuffer(PIFHead.DataBlockLength);
            // The same buffer is zeroed and reused to preset the colour block.
            for (int i = 0; i < m_LOutBuf; i++)
                m_outbuf[i] = 0;
            FillByBuffer(PIFHead.ColorBlockLength);   
            
        }

        /// <summary>
        /// Writes c bytes from the start of the buffer, in chunks no larger than the buffer.
        /// </summary>
        private void FillByBuffer(int c)
        {
            while (c > 0)
            {
                int q = Math.Min(m_LOutBuf,c);
                m_sw.Write(m_outbuf,0,q);
                c -= q;
            }
        }

        public void SetProc(IResultContainer proc)
        {
            m_proc = proc;
        }

        /// <summary>
        /// The finalizer deletes a file still open; after Close, m_sw is null and nothing happens.
        /// </summary>
        ~MFSavePIF()
        {
            Abort();
        }

        public void Abort()
        {
            if (m_sw != null)
            {
                m_sw.Close();
                // A file that was opened but not finished is removed.
                System.IO.File.Delete(m_fn);
                if (m_proc != null)
                    m_proc = null;
            }
        }

        public void RegisterParent()
        {
            m_NParent++;
        }

        public void Close()
        {
            // Calls beyond the registered count are absorbed here; the last one closes the stream
            // and reports the file name.
            if (--m_NParent > 0)
                return;
            m_sw.Close();
            m_sw = null;
            if (m_proc != null)
                m_proc.EndProcess(m_fn);
        }

        public void AddArea(int xstart,int xend,int astart,int aend)
        {
        }

        /// <summary>
        /// Handles arr[idx0] to arr[idx1-1]; the extra pass at i == idx1 only flushes the last run.
        /// </summary>
        public unsafe void AddLines(BTXLine[] arr, int idx0, int idx1)
        {
            if (m_sw == null)
            {
                InitStream();
            }

            int rln0 = arr[idx0].id;

            int nln = idx1 - idx0;
            // The buffer is sized for 13 bytes per point, 12 for three floats and 1 for colour.
            int ebuf = NY * nln * 13;

            if (ebuf > m_LOutBuf)
            {
                m_LOutBuf = ebuf;
                m_outbuf = new byte[ebuf];
            }

            // Colour bytes of the run start right after the coordinate part of the buffer.
            int ebuf1 = NY * nln * 12;

            int rxpos = rln0;

            int q = 0;
            for (int i = idx0; i <= idx1; i++)
            {
                // Lines with consecutive ids form one run written with a single seek: ids 5,6,7,10
                // write 5–7 together, then 10.
                if (i == idx1 || arr[i].id != rln0)
                {
                    // Line id rxpos sits at rxpos*NY*12 in the data block and at rxpos*NY in the
                    // colour block.
                    m_sw.Seek(OffsetDat + rxpos * NY * 12,SeekOrigin.Begin);
                    m_sw.Write(m_outbuf,0,q * 12);

                    m_sw.Seek(OffsetColor + rxpos * NY,SeekOrigin.Begin);
                    m_sw.Write(m_outbuf,ebuf1,q);
                    if (i == idx1)
                        break;

                    rxpos = rln0 = arr[i].id;
                    q = 0;
                }
                // Every line must have exactly NY points, or an exception is thrown.
                if (arr[i].LPts != NY)
                    throw new Exception("wrong line length in SaveBTX.AddLines: " + arr[i].LPts + " instead of " + NY);
                int[] p = arr[i].Pts;

                fixed (byte* ptr = m_outbuf)
                {
                    float* pp = (float*)ptr;
                    for (int j = 0; j < NY; j++)
                    {
                        int k = q + j;

                        // Each point is four ints x,y,z,amplitude, and a point with x, y and z all
                        // zero counts as missing.
                        bool Vpt = p[j << 2] != 0 || p[(j << 2) + 1] != 0 || p[(j << 2) + 2] != 0;
                        if (Vpt)
                        {
                            if (m_ZUp)
                            {
                                pp[3*k] = (float)(p[j << 2] / m_Scale);
                                pp[3*k+1] = (float)(-p[(j <<2)+2] / m_Scale);
                                pp[3*k+2] = (float)(p[(j << 2) + 1] / m_Scale);
                            }
                            else
                            {
                                pp[3*k] = (float)(p[j << 2] / m_Scale);
                                pp[3*k+1] = (float)(p[(j << 2) + 1] / m_Scale);
                                pp[3*k+2] = (float)(p[(j << 2) + 2] / m_Scale);
                            }
                        }
                        else
                        {
                            pp[3*k] = pp[3*k+1] = pp[3*k+2] = IllValue;
                        }

                        // Colour is the square root of amplitude/20000, capped at 255: 200000000
                        // gives 100, and 2000000000 gives 255.
                        ptr[ebuf1 + k] = (byte)Math.Min(255.0,Math.Sqrt(p[(j << 2) + 3] / 20000.0));
                    }
                }

                q += NY;
                // Counts the next expected id, so a line whose id breaks the sequence starts a new
                // run.
                rln0++;
            }
        }
    }
}
