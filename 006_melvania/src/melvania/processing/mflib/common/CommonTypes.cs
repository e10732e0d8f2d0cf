/*
 * Shared mflib types: a sink for final results, point callback delegates, algorithm and
 * correction-pass enums that repeat RU_Algorithm and RU_CorrectPasses value for value, and a
 * bit-flag set.
 */
using System;

namespace melvania.processing.mflib.common
{
    public interface IResultContainer
    {
        void EndProcess(object result);
    }

    public delegate int MFGetPointFunc(int ax, int ay, int dist, bool qexp);

    public enum MF_RU_Algorithm
    {
        Direct = 0,
        Heuristic1D = 1,
    }

    public enum MF_RU_CorrectPasses
    {
        None = 0,
        Fast = 1,
        Smart = 2,
    }

    /// <summary>
    /// Each member is its own power of two from 1 to 32768, so flags combine with | and are tested
    /// with &amp;; for example, PT_Primary | PT_Crack is 2049.
    /// </summary>
    [Flags]
    public enum PTFlags
    {
        PT_Primary = 1,
        PT_Set = 2,
        PT_ExportMask = 4,
        PT_CrackLeft = 8,
        PT_CrackDown = 16,
        PT_UserMask = 32,
        PT_ExpressMask = 64,
        PT_AMin = 128,
        PT_AMax = 256,
        PT_DMin = 512,
        PT_DMax = 1024,
        PT_Crack = 2048,
        PT_MinArea = 4096,
        PT_IncAngle = 8192,
        PT_Contr = 16384,
        PT_ContrAmp = 32768,
    }

    public enum PictureCS
    {
        PROJECTIVE = 0,
        SPHERICAL = 1,
        SCANNER = 2,
    }

    public delegate norlania.lib.math.geom.VD3 PointCorrection(norlania.lib.math.geom.VD3 pt);

    public delegate bool ProcessRawC3DPoint(melvania.CorrLib.AmpDistPT[] pt, int ax, int ay, bool qjmp);
}
