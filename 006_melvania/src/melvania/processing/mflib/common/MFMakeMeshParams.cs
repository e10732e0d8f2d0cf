/*
 * Holds mesh-building settings as ten protected fields, declared together at the top with their
 * defaults, each exposed by an unchecked get/set property. Copy creates a default instance and
 * lets CopyTo overwrite all ten values, which gives an independent snapshot because every field is
 * a value type. Because the class is marked for runtime serialization, these field names and types
 * define the shape of the stored data.
 */
using System;

namespace melvania.processing.mflib.common
{
    [Serializable]
    public class MFMakeMeshParams
    {
        /// <summary>
        /// The defaults are plain literals, and the setters accept any value, so a zero or negative
        /// resolution, level count or point limit is stored unchanged.
        /// </summary>
        protected double m_MeshResolution = 1100000;
        protected int m_NJoinLevels = 5;
        protected bool m_UseSubsampling = false;
        protected double m_JoinHeight = 10;
        protected bool m_UseJoinAmp = false;
        protected double m_JoinAmpCf = 0.1;
        protected double m_EdgeLimit = 100000;
        protected double m_IncAngleLimit = 55000000;
        protected double m_DDistLimit = 80000;
        protected int m_MaxNPoints = 1000000;

        public bool UseSubsampling
        {
            get { return m_UseSubsampling; }
            set { m_UseSubsampling = value; }
        }

        public double MeshResolution
        {
            get { return m_MeshResolution; }
            set { m_MeshResolution = value; }
        }

        public double JoinHeight
        {
            get { return m_JoinHeight; }
            set { m_JoinHeight = value; }
        }

        public int NJoinLevels
        {
            get { return m_NJoinLevels; }
            set { m_NJoinLevels = value; }
        }

        public bool UseJoinAmp
        {
            get { return m_UseJoinAmp; }
            set { m_UseJoinAmp = value; }
        }

        public double JoinAmpCf
        {
            get { return m_JoinAmpCf; }
            set { m_JoinAmpCf = value; }
        }

        public double EdgeLimit
        {
            get { return m_EdgeLimit; }
            set { m_EdgeLimit = value; }
        }

        public double IncAngleLimit
        {
            get { return m_IncAngleLimit; }
            set { m_IncAngleLimit = value; }
        }

        public double DDistLimit
        {
            get { return m_DDistLimit; }
            set { m_DDistLimit = value; }
        }

        public int MaxNPoints
        {
            get { return m_MaxNPoints; }
            set { m_MaxNPoints = value; }
        }

        public MFMakeMeshParams Copy()
        {
            MFMakeMeshParams res = new MFMakeMeshParams();
            CopyTo(res);
            return res;
        }

        /// <summary>
        /// Assigns in a different order from the declarations, which makes no difference because
        /// each setter only stores its value. A new field must be added here too, or Copy will
        /// carry its default; a null res throws NullReferenceException.
        /// </summary>
        public void CopyTo(MFMakeMeshParams res)
        {
            res.DDistLimit = DDistLimit;
            res.EdgeLimit = EdgeLimit;
            res.IncAngleLimit = IncAngleLimit;
            res.JoinAmpCf = JoinAmpCf;
            res.JoinHeight = JoinHeight;
            res.MeshResolution = MeshResolution;
            res.UseJoinAmp = UseJoinAmp;
            res.UseSubsampling = UseSubsampling;
            res.NJoinLevels = NJoinLevels;
            res.MaxNPoints = MaxNPoints;
        }
    }
}
