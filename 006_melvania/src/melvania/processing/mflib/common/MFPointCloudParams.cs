/*
 * Holds thirteen settings behind unchecked get/set properties: limits, sampling rates, an output
 * type string, units, an orientation number and several flags. Copy builds a default instance and
 * CopyTo overwrites all thirteen, while Equal compares all thirteen. A Copy therefore equals its
 * source until either one changes, unless Percent or Units is NaN.
 */
using System;

namespace melvania.processing.mflib.common
{
    [Serializable]
    public class MFPointCloudParams
    {
        /// <summary>
        /// Defaults to int.MaxValue, the largest value an int can hold, unlike the finite point
        /// limits of the mesh and picture settings.
        /// </summary>
        protected int m_MaxNPoints = int.MaxValue;
        public int MaxNPoints
        {
            get { return m_MaxNPoints; }
            set { m_MaxNPoints = value; }
        }

        protected int m_PtbResolution = 25;
        public int PtbResolution
        {
            get { return m_PtbResolution; }
            set { m_PtbResolution = value; }
        }

        /// <summary>
        /// Percent and Units are the two doubles, and Equal compares them exactly, so a Percent
        /// computed as 0.1+0.2 does not equal one set to 0.3.
        /// </summary>
        protected double m_Percent = 10;

        public double Percent
        {
            get { return m_Percent; }
            set { m_Percent = value; }
        }

        protected int m_HorSparse = 1;
        public int HorSparse
        {
            get { return m_HorSparse; }
            set { m_HorSparse = value; }
        }

        protected bool m_EqResol = true;
        public bool EqResol
        {
            get { return m_EqResol; }
            set { m_EqResol = value; }
        }

        protected int m_HRate = 1;

        public int HRate
        {
            get { return m_HRate; }
            set { m_HRate = value; }
        }


        /// <summary>
        /// FType is the only reference-type setting. CopyTo shares the same string instance, which
        /// causes no aliasing problem because strings are immutable. Equal compares it by value
        /// with ordinal string ==, so two nulls are equal and letters differing only in case are
        /// not.
        /// </summary>
        protected string m_FType = "ptb";
        public string FType
        {
            get { return m_FType; }
            set { m_FType = value; }
        }

        protected double m_Units = 1.0;
        public double Units
        {
            get { return m_Units; }
            set { m_Units = value; }
        }

        protected int m_Orient = 78;
        public int Orient
        {
            get { return m_Orient; }
            set { m_Orient = value; }
        }
        protected bool m_AdjustAmpl = false;
        public bool AdjustAmpl
        {
            get { return m_AdjustAmpl; }
            set { m_AdjustAmpl = value; }
        }

        protected bool m_ZUp = false;
        public bool ZUp
        {
            get { return m_ZUp; }
            set { m_ZUp = value; }
        }

        protected bool m_VOnGrid = false;
        public bool VOnGrid
        {
            get { return m_VOnGrid; }
            set { m_VOnGrid = value; }
        }

        protected int m_MaxAmpl = 20000;
        public int MaxAmpl
        {
            get { return m_MaxAmpl; }
            set { m_MaxAmpl = value; }
        }


        public MFPointCloudParams Copy()
        {
            MFPointCloudParams res = new MFPointCloudParams();
            CopyTo(res);
            return res;
        }

        /// <summary>
        /// Does not follow declaration order, with AdjustAmpl before Percent, but order does not
        /// matter because setters only store. A null res throws NullReferenceException.
        /// </summary>
        public void CopyTo(MFPointCloudParams res)
        {
            res.MaxNPoints = MaxNPoints;
            res.PtbResolution = PtbResolution;
            res.AdjustAmpl = AdjustAmpl;
            res.Percent = Percent;
            res.EqResol = EqResol;
            res.HorSparse = HorSparse;
            res.HRate = HRate;
            res.FType = FType;
            res.Units = Units;
            res.ZUp = ZUp;
            res.Orient = Orient;
            res.VOnGrid = VOnGrid;
            res.MaxAmpl = MaxAmpl;
        }

        /// <summary>
        /// Checks the same thirteen properties as CopyTo, in yet another order. A new setting must
        /// be added to both methods, or a Copy may stop comparing equal to its source.
        /// </summary>
        public bool Equal(MFPointCloudParams parm)
        {
            return
                (MaxNPoints == parm.MaxNPoints) &&
                (PtbResolution == parm.PtbResolution) &&
                (EqResol == parm.EqResol) &&
                (HorSparse == parm.HorSparse) &&
                (HRate == parm.HRate) &&
                (Percent == parm.Percent) &&
                (AdjustAmpl == parm.AdjustAmpl) &&
                (FType == parm.FType) &&
                (Units == parm.Units) &&
                (ZUp == parm.ZUp) &&
                (Orient == parm.Orient) &&
                (MaxAmpl == parm.MaxAmpl) &&
                (VOnGrid == parm.VOnGrid);
        }
    }
}
