/*
 * Declares the point record that crosses into the native point-file library and the cdecl entry
 * points of BWPointFile80.dll, split into a read group and a write group. No entry takes a file or
 * scene handle, so each call acts on whatever scene the library currently has open. The
 * BWPointFile wrapper uses the write group in the order CreateScene, then puts, then
 * CloseNewScene, and brackets SaveBitmapToFile between Open and Close.
 */
using System;
using System.Runtime.InteropServices;

#region struct Support
/// <summary>
/// Sequential layout keeps the fields in declared order, so arrays of this struct match the native
/// point record: three doubles, then a 16-bit intensity.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct IntensityPoint
{
    public double x;
    public double y;
    public double z;
    public UInt16 intensity;
}
#endregion

namespace Brimeto.Native
{
    #region unsafe methods
    /// <summary>
    /// A missing DLL surfaces as DllNotFoundException at the first call, which the wrapper catches
    /// and turns into a 0 result.
    /// </summary>
    internal class UnsafeNativeMethods
    {
        #region Read
        /// <summary>
        /// The filename is marshaled as a narrow Ansi string; the wrapper passes bWrite false when
        /// opening a file only to export its bitmap.
        /// </summary>
        [DllImport("BWPointFile80.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_Open(string pszFilename, bool bWrite);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsVertical();

        /// <summary>
        /// The read-side indices are int references, while the write-side PutPoint uses UInt16
        /// references.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetPoint(ref int columnIndex, ref int rowIndex, ref IntensityPoint returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_Close();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetCurrentPoint(ref IntensityPoint returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_SkipPoints(int nSkipPoints);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsMeters();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsQuantizedR();

        /// <summary>
        /// The caller allocates returnBuffer; [Out] copies what the native side writes back into
        /// the managed array after the call.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetRow(int rowIndex, [Out] IntensityPoint[] returnBuffer);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetColumn(int colIndex, [Out] IntensityPoint[] ptr);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsRegistered();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 BWPAPI_GetNumberRows();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 BWPAPI_GetNumberColumns();

        /// <summary>
        /// The double arrays are blittable and get pinned during the call, so native writes into
        /// them reach the caller without [Out].
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_GetCenter(double[] returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_GetBounds(double[] minP, double[] maxP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 BWPAPI_GetPointCount();
        #endregion

        #region Write
        /// <summary>
        /// The wrapper passes dRangeMax as 100.0 for meter scenes and 328.084 for feet scenes
        /// unless an explicit range is given.
        /// </summary>
        [DllImport("BWPointFile80.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_CreateScene(string pszSceneFile,
            int nSceneWidth, int nSceneHeight, double dRangeMax, bool byMeter, bool bByColumn);

        /// <summary>
        /// [In] copies the points to native memory only; nothing written back is seen by the
        /// caller.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_PutRow(int rowIndex, [In] IntensityPoint[] pointBuffer);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_PutColumn(int columnIndex, [In] IntensityPoint[] pointBuffer);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_PutPoint(ref UInt16 columnIndex, ref UInt16 rowIndex,ref IntensityPoint returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_NormalizeIntensities();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_CloseNewScene();

        /// <summary>
        /// With no CharSet given, the DllImport default of Ansi applies to imgFile.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_SaveBitmapToFile(string imgFile);
        #endregion


    }

    #endregion
}
