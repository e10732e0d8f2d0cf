/*
 * Wraps generated configuration objects behind the library's interfaces. FBlock keeps the wrapped
 * object. It derives Name from the object's type text and reads Enabled by reflection through
 * ModuleDescription, which HVData also uses to write the flag. HVData reads and writes its
 * coefficients in the first entry of the wrapped object's Parameters array, and falls back to
 * local fields when that array is empty. FreqVParamsImpl takes its frequency data from an
 * IPrvConfiguration instead.
 */
using System;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;
using melvania.lib.Services;
namespace melvania.lib.RelPRV
{
    internal class FBlock:IFBlock
    {
        /// <summary>
        /// The wrapped object. Enabled reads its EnabledSpecified and Enabled members by name, so
        /// the object must have both for that property to work.
        /// </summary>
        protected readonly object m_ob;
        internal FBlock(object _ob)
        {
            m_ob = _ob;
        }
        #region IFBlock Members

        public virtual string Name
        {
            get 
            {
                // Takes the text between the last dot and the last "Type" in ToString. For
                // "a.b.HVCorrectionPCType", lfp is 3 and lft is 18, so Substring(4, 14) gives
                // "HVCorrectionPC". The text must contain "Type" after the last dot, or Substring
                // throws.
                string type = m_ob.ToString();
                int lfp = type.LastIndexOf('.');
                int lft = type.LastIndexOf( "Type");
                return type.Substring(lfp + 1, lft - lfp-1 );
            }
        }

        public virtual bool Enabled
        {
            get 
            {
                bool sp = (bool)ModuleDescription.GetFieldOrProperty( m_ob, "EnabledSpecified");
                // While EnabledSpecified is unset, Enabled carries no value, so the block reports
                // disabled whatever Enabled holds.
                if (!sp)
                {
                    return false;
                }
                
                return (bool)ModuleDescription.GetFieldOrProperty(m_ob,"Enabled");
            }
            
            
        }
        #endregion
    }


    #region IHVData Members

    internal class HVData:FBlock, IHVData
    {
        /// <summary>
        /// default threshold
        /// </summary>
        private double m_T0 = 24;
        /// <summary>
        /// These fallbacks are never assigned in this class, so they read as zero when no parameter
        /// entry exists. Only T0 has a non-zero default.
        /// </summary>
        private double m_A;
        private double m_B;
        private int m_HV_V0;
        melvania.lib.RelPRVClasses.HVCorrectionPCType m_t;
        public bool HasAutoMode
        {
            get
            {
                return m_t.HasAutoMode;
            }
            
        }
        /// <summary>
        /// true when  correction is automatic
        /// </summary>
        public bool Auto
        {
            get
            {
                return m_t.Auto;
            }
        }
        /// <summary>
        /// indicates wether HV correction is enabled
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // EnabledSpecified is set first. The inherited getter returns false while it is
                // unset, so this order lets it report the new value.
                ModuleDescription.SetFieldOrProperty(m_ob, "EnabledSpecified", true);
                ModuleDescription.SetFieldOrProperty(m_ob, "Enabled", value);
            }
        }
        internal HVData(melvania.lib.RelPRVClasses.HVCorrectionPCType _t)
            : base(_t)
        {
            m_t = _t;
        }
    #region HV Coefficients
        /// <summary>
        /// Each coefficient reads and writes Parameters[0] of the wrapped object when that entry
        /// exists. With an empty array, the getter returns its local fallback and the setter does
        /// nothing, so a written value does not read back.
        /// </summary>
        public double A
        {
            get
            {
                if (m_t != null && m_t.Parameters.Length >0)
                {
                    return m_t.Parameters[0].HV_A;
                }
                return m_A;
            }
            set
            {
            if (m_t != null && m_t.Parameters.Length > 0)
            {
                m_t.Parameters[0].HV_A=value;
            }
            }
         }
                public double B
        {
			get
			{
				if (m_t != null && m_t.Parameters.Length > 0)
                {
                    return m_t.Parameters[0].HV_B;
                }
                return m_B;
			}
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0)
                {
                    m_t.Parameters[0].HV_B = value;
                }
            }
        }
        public double T0
        {
            get
            {
                if (m_t != null && m_t.Parameters.Length > 0)
                {
                    return m_t.Parameters[0].HV_T0;
                }
                return m_T0;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0)
                {
                    m_t.Parameters[0].HV_T0 =value;
                }
            }
        }
        public int HV_V0
        {
            get
            {
                if (m_t != null && m_t.Parameters.Length > 0)
                {
                    return m_t.Parameters[0].HV_V0;
                }
                return m_HV_V0;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0)
                {
                    m_t.Parameters[0].HV_V0 =value;
                }
            }
        }
    #endregion
    }

    #endregion

    internal class FSphericalBlock :FBlock, IFSphericalBlock
    {
        private  double[] m_MirrorMark;

        #region IFSphericalBlock Members

        public virtual double[] MirrorMarks
        {
            get { return m_MirrorMark ; }
        }
        #endregion
        /// <summary>
        /// Views the wrapped object as a TmlMotorsType. The constructor accepts only that type, so
        /// the cast holds.
        /// </summary>
        RelPRVClasses.TmlMotorsType T
        {
            get
            {
                return (RelPRVClasses.TmlMotorsType)base.m_ob;
            }
        }
        internal FSphericalBlock(melvania.lib.RelPRVClasses.TmlMotorsType pars)
            : base(pars)
        {
  
        }
    }

    internal class  FreqVParamsImpl :IFrequencyData
    {
        IPrvConfiguration m_cfg;
        public  FreqVParamsImpl(IPrvConfiguration _cfg)
        {
            m_cfg = _cfg;
        }

        #region IFrequencyData Members
        /// <summary>
        /// NF and Freq call the configuration directly, so callers check IsPresent first whenever
        /// it may have been built with null.
        /// </summary>
        public bool IsPresent
        {
            get
            {
                return  m_cfg!=null;
            }
        }
        public int NF
        {
            get 
            {
                return m_cfg.NFreq();
            }
        }

        public double[] Freq
        {
            get
            {
                return m_cfg.Freqs();
            }
        }
        #endregion
    }
}
