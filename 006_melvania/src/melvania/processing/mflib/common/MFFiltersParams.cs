/*
 * Holds one set of filter settings: numeric thresholds, plus on/off flags that sit beside them.
 * Each setting has a plain get/set property with no validation, so any value is stored as given,
 * including negatives or a minimum above its maximum. Copy builds a default instance and fills it
 * through CopyTo, and IsEqual compares the settings one by one, so callers can take a snapshot and
 * later tell whether anything changed. The class is marked for runtime serialization, which works
 * on fields, so renaming or retyping the protected m_ fields can stop stored data from loading
 * again.
 */
using System;

namespace melvania.processing.mflib.common
{
    [Serializable]
    public class MFFiltersParams
    {
        /// <summary>
        /// Each threshold here has its own bUse flag below, and the two are stored independently,
        /// so turning a flag off does not reset its threshold.
        /// </summary>
        protected int m_AMax = 20000;
        public int AMax
        {
            get { return m_AMax; }
            set { m_AMax = value; }
        }

        protected int m_AMin = 200;
        public int AMin
        {
            get { return m_AMin; }
            set { m_AMin = value; }
        }

        protected int m_DMax = 100000000;
        public int DMax
        {
            get { return m_DMax; }
            set { m_DMax = value; }
        }

        protected int m_DMin = 0;
        public int DMin
        {
            get { return m_DMin; }
            set { m_DMin = value; }
        }

        /// <summary>
        /// GapWidth, MinArea and IncidenceAngle are doubles, so IsEqual compares them with exact
        /// ==, and values that differ only by rounding count as different.
        /// </summary>
        protected double m_GapWidth = 3;
        public double GapWidth
        {
            get { return m_GapWidth; }
            set { m_GapWidth = value; }
        }
        protected double m_MinArea = 200;
        public double MinArea
        {
            get { return m_MinArea; }
            set { m_MinArea = value; }
        }

        protected double m_IncidenceAngle = 200;
        public double IncidenceAngle
        {
            get { return m_IncidenceAngle; }
            set { m_IncidenceAngle = value; }
        }

        /// <summary>
        /// Among the flags with properties, bUseAMin, bUseDMin, bUseGaps, bUseMinArea and
        /// bUseUserMask start true and the others start false.
        /// </summary>
        protected bool m_bUseAMax = false;
        public bool bUseAMax
        {
            get { return m_bUseAMax; }
            set { m_bUseAMax = value; }
        }

        protected bool m_bUseAMin = true;
        public bool bUseAMin
        {
            get { return m_bUseAMin; }
            set { m_bUseAMin = value; }
        }

        protected bool m_bUseDMax = false;
        public bool bUseDMax
        {
            get { return m_bUseDMax; }
            set { m_bUseDMax = value; }
        }

        protected bool m_bUseDMin = true;
        public bool bUseDMin
        {
            get { return m_bUseDMin; }
            set { m_bUseDMin = value; }
        }

        protected bool m_bUseGaps = true;
        public bool bUseGaps
        {
            get { return m_bUseGaps; }
            set { m_bUseGaps = value; }
        }

        protected bool m_bUseCtrData = false;
        public bool bUseCtrData
        {
            get { return m_bUseCtrData; }
            set { m_bUseCtrData = value; }
        }

        protected bool m_bUseInsData = false;
        public bool bUseInsData
        {
            get { return m_bUseInsData; }
            set { m_bUseInsData = value; }
        }

        protected bool m_bUseMinArea = true;
        public bool bUseMinArea
        {
            get { return m_bUseMinArea; }
            set { m_bUseMinArea = value; }
        }

        protected bool m_bUseIncAngle = false;
        public bool bUseIncAngle
        {
            get { return m_bUseIncAngle; }
            set { m_bUseIncAngle = value; }
        }

        protected bool m_bUseUserMask = true;
        public bool bUseUserMask
        {
            get { return m_bUseUserMask; }
            set { m_bUseUserMask = value; }
        }

        /// <summary>
        /// Unlike the other flags, this one has no property, and neither CopyTo nor IsEqual touches
        /// it, so an instance made by Copy holds the default true whatever the source held.
        /// </summary>
        protected bool m_bUseExportMask = true;

        protected bool m_bUseContrAmp = false;
        public bool bUseContrAmp
        {
            get { return m_bUseContrAmp; }
            set { m_bUseContrAmp = value; }
        }

        /// <summary>
        /// Starts from a default-constructed instance, so the result differs from this one only in
        /// fields that CopyTo leaves out.
        /// </summary>
        public MFFiltersParams Copy()
        {
            MFFiltersParams res = new MFFiltersParams();
            CopyTo(res);
            return res;
        }

        /// <summary>
        /// Overwrites the properties of res in place; a null res throws NullReferenceException at
        /// the first assignment, and passing this instance leaves it unchanged.
        /// </summary>
        public void CopyTo(MFFiltersParams res)
        {
            res.AMax = AMax;
            res.AMin = AMin;
            res.DMax = DMax;
            res.DMin = DMin;
            res.GapWidth = GapWidth;
            res.MinArea = MinArea;
            res.IncidenceAngle = IncidenceAngle;
            res.bUseAMax = bUseAMax;
            res.bUseAMin = bUseAMin;
            res.bUseDMax = bUseDMax;
            res.bUseDMin = bUseDMin;
            res.bUseGaps = bUseGaps;
            res.bUseCtrData = bUseCtrData;
            res.bUseInsData = bUseInsData;
            res.bUseMinArea = bUseMinArea;
            res.bUseIncAngle = bUseIncAngle;
            res.bUseUserMask = bUseUserMask;
            res.bUseContrAmp = bUseContrAmp;
        }

        /// <summary>
        /// Returns true only when all eighteen compared properties match. A NaN in any double makes
        /// an instance unequal even to itself, and a null res throws NullReferenceException.
        /// </summary>
        public bool IsEqual(MFFiltersParams res)
        {
            return res.AMax == AMax &&
                res.AMin == AMin &&
                res.DMax == DMax &&
                res.DMin == DMin &&
                res.GapWidth == GapWidth &&
                res.MinArea == MinArea &&
                res.IncidenceAngle == IncidenceAngle &&
                res.bUseAMax == bUseAMax &&
                res.bUseAMin == bUseAMin &&
                res.bUseDMax == bUseDMax &&
                res.bUseDMin == bUseDMin &&
                res.bUseGaps == bUseGaps &&
                res.bUseCtrData == bUseCtrData &&
                res.bUseInsData == bUseInsData &&
                res.bUseMinArea == bUseMinArea &&
                res.bUseIncAngle == bUseIncAngle &&
                res.bUseContrAmp == bUseContrAmp &&
                res.bUseUserMask == bUseUserMask;
        }
    }
}
