/*
 * Describes the 512-byte header of a PIF file and serialises it. The fields hold header values,
 * with defaults for version string, data type, invalid-point marker, scales and colour flag.
 * SetWidth and SetHeight each recompute the two block sizes, so they can be called in either
 * order. Pack writes every field at a fixed byte offset through pointer writes, so numbers come
 * out in the machine's native byte order.
 */
namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Заголовок PIF-файла (512 байт).
    /// </summary>
    internal class PIFHeader
    {
        /// <summary>
        /// Only the low byte of each character is stored, in at most 64 bytes for the version and
        /// 128 for comments.
        /// </summary>
        internal string FormatVersion = "PIF Format v2.0";
        internal string UserComments = "";
        internal byte[] Dummy1;
        internal int ImageParamFlag;
        internal int ImageDataType = 1;
        /// <summary>
        /// Marker written into all three coordinates of a missing point.
        /// </summary>
        internal float InvalidPoint = 1e+38f;
        internal int Width;
        internal int Height;
        /// <summary>
        /// 12 bytes per point for three floats, and ColorBlockLength is 1 byte per point; 500 by
        /// 1000 gives 6000000 and 500000.
        /// </summary>
        internal int DataBlockLength;
        internal int ScaleFlag;
        internal float IScale = 1f;
        internal float JScale = 1f;
        internal int TransfoMatrixFlag;
        internal double[] TransfoMatrix;
        internal int ImageColorFlag = 1;
        internal int ColorBlockLength;
        internal int CameraPositionFlag;
        internal float CameraX;
        internal float CameraY;
        internal float CameraZ;
        internal int[] Dummy2;
        /// <summary>
        /// Used by MFSavePIF to pass its scale.
        /// </summary>
        internal float RScale = 1f;

        public PIFHeader()
        {
        }

        internal void SetWidth(int w)
        {
            Width = w;
            DataBlockLength = 12 * Width * Height;
            ColorBlockLength = Width * Height;
        }

        internal void SetHeight(int h)
        {
            Height = h;
            DataBlockLength = 12 * Width * Height;
            ColorBlockLength = Width * Height;
        }

        internal unsafe byte[] Pack()
        {
            // Layout: version 0–63, comments 64–191, Dummy1 192–199, integer and float fields
            // 200–239, a 16-double matrix 240–367, colour and camera fields 368–391, and Dummy2 as
            // 30 ints at 392–511.
            byte[] buf = new byte[512];
            for (int i = 0; i < 512; i++)
                buf[i] = 0;
            for (int i = 0; i < 64 && i < FormatVersion.Length; i++)
                buf[i] = (byte)FormatVersion[i];
            for (int i = 0; i < 128 && i < UserComments.Length; i++)
                buf[64 + i] = (byte)UserComments[i];
            if (Dummy1 != null)
            {
                for (int i = 0; i < 8 && i < Dummy1.Length; i++)
                    buf[192 + i] = Dummy1[i];
            }

            fixed (byte* ptr = buf)
            {
                *(int*)(ptr + 200) = ImageParamFlag;
                *(int*)(ptr + 204) = ImageDataType;
                *(float*)(ptr + 208) = InvalidPoint;
                *(int*)(ptr + 212) = Width;
                *(int*)(ptr + 216) = Height;
                *(int*)(ptr + 220) = DataBlockLength;
                *(int*)(ptr + 224) = ScaleFlag;
                *(float*)(ptr + 228) = IScale;
                *(float*)(ptr + 232) = JScale;
                *(int*)(ptr + 236) = TransfoMatrixFlag;
                double* mtx = (double*)(ptr + 240);
                // Without a matrix, an identity 4x4 is written: i%5==0 is true for i = 0, 5, 10,
                // 15, the diagonal.
                for (int i = 0; i < 16; i++)
                    mtx[i] = TransfoMatrix != null ? TransfoMatrix[i] : (i % 5 == 0 ? 1.0 : 0.0);
                *(int*)(ptr + 368) = ImageColorFlag;
                *(int*)(ptr + 372) = ColorBlockLength;
                *(int*)(ptr + 376) = CameraPositionFlag;
                *(float*)(ptr + 380) = CameraX;
                *(float*)(ptr + 384) = CameraY;
                *(float*)(ptr + 388) = CameraZ;
                // At most 30 ints fit in the remaining 120 bytes, so longer arrays are cut off.
                if (Dummy2 != null)
                {
                    int* dm = (int*)(ptr + 392);
                    for (int i = 0; i < 30 && i < Dummy2.Length; i++)
                        dm[i] = Dummy2[i];
                }
            }
            return buf;
        }
    }
}
