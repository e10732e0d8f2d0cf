/*
 * Holds picture settings: the AddAdjAmpl flag, a PictureCS coordinate choice, a point limit, and a
 * step stored as a raw double but exposed as a SphericalResolution. Copy and CopyTo duplicate
 * these four settings, and Equal compares them, matching the step by its UnitsPerPoint value.
 */
using System;
using norlania.lib.math;
namespace melvania.processing.mflib.common
{
    [Serializable]
    public class MFMakePictureParams
    {
        /// <summary>
        /// Sixteen labels in a fixed order; as a static array they are shared by every instance and
        /// are never copied, compared or serialized with one.
        /// </summary>
        public static string[] BitMasks = new string[] { "Present", "bData", "ExportMask", "bCrackLeft", "bCrackDown",
                                                        "bUserMask", "bExpress", "bAMin", "bAMax", "bDMin", "bDMax", "bFilm" ,
                                                        "bMinArea", "bIncAngle", "bContr", "bContrAmp" };

        /// <summary>
        /// Stores the UnitsPerPoint value rather than an object, so only this double is serialized.
        /// </summary>
        protected double m_DX = 1200000;

        protected bool m_AddAdjAmpl = false;
        public bool AddAdjAmpl
        {
            get { return m_AddAdjAmpl; }
            set { m_AddAdjAmpl = value; }
        }

        protected PictureCS m_Coords = PictureCS.SCANNER;
        public PictureCS Coords
        {
            get { return m_Coords; }
            set { m_Coords = value; }
        }

        protected int m_MaxNPoints = 50000000;
        public int MaxNPoints
        {
            get { return m_MaxNPoints; }
            set { m_MaxNPoints = value; }
        }

        public MFMakePictureParams Copy()
        {
            MFMakePictureParams res = new MFMakePictureParams();
            CopyTo(res);
            return res;
        }

        public void CopyTo(MFMakePictureParams res)
        {
            res.DX = DX;
            res.AddAdjAmpl = AddAdjAmpl;
            res.Coords = Coords;
            res.MaxNPoints = MaxNPoints;
        }

        /// <summary>
        /// Exact comparison on the resolution double; a null parm throws NullReferenceException.
        /// </summary>
        public bool Equal(MFMakePictureParams parm)
        {
            return (MaxNPoints == parm.MaxNPoints) &&
                (DX.UnitsPerPoint == parm.DX.UnitsPerPoint) &&
                (AddAdjAmpl == parm.AddAdjAmpl) &&
                (Coords == parm.Coords);
        }

        /// <summary>
        /// Each get builds a new SphericalResolution from m_DX, so changing the returned object
        /// does not alter these settings and callers must assign DX back.
        /// </summary>
        public SphericalResolution DX
        {
            get { return new SphericalResolution(m_DX); }
            set { m_DX = value.UnitsPerPoint; }
        }
    }
}
