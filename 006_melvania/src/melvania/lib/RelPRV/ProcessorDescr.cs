/*
 * Builds a table of station descriptions from a processor configuration object. The constructor
 * reflects over every public field and property and keeps the values that are CBUS stations. It
 * wraps each one in a description chosen by its concrete type and stores it under a name.
 * GetStation and StationsDescriptions then read that table.
 */
using System;
using melvania.lib.RelPRVClasses;
using System.Collections;
using System.Reflection;

namespace melvania.lib.RelPRV
{
    internal class ProcessorDescr : melvania.lib.Interfaces.IProcessorDescr
    {
        readonly melvania.lib.RelPRVClasses.ProcessorsType m_pd;
        readonly Hashtable m_ht;
        internal ProcessorDescr(melvania.lib.RelPRVClasses.ProcessorsType _pd, melvania.lib.RelPRVClasses.CBUS_ParameterType[] _cbp)
        {
            m_pd = _pd;
            m_ht = new Hashtable();
            // Fields and properties are gathered into one list, so a station is found whichever
            // way the class exposes it. Values that are null or not a CBUSStationType are skipped
            // by the as-cast below.
            FieldInfo[] fis = m_pd.GetType().GetFields();
            PropertyInfo[] pis = m_pd.GetType().GetProperties();
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            foreach (FieldInfo i in fis)
            {
                al.Add(i.Name);
            }
            foreach (PropertyInfo inf in pis)
            {
                al.Add(inf.Name);
            }
            foreach (string n in al)
            {
                CBUSStationType cbt =ModuleDescription.GetFieldOrProperty(m_pd, n)  as CBUSStationType;
                if (cbt != null)
                {
                    StationDescription sd;
                    if (cbt is S3DLxType)
                    {
                        // S3DLx stations get the synthesizer description, named after their
                        // member. The other listed types, apart from synthesizers, get a plain
                        // StationDescription.
                        sd = new FSynthStationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is S3DOType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is S3DFType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is CPU1Type)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is S3DEType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is LSFTYType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is PWRType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is ADCCBUSType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is TSTType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else if (cbt is SYNTHESIZERType)
                    {
                        melvania.lib.RelPRVClasses.SYNTHESIZERType st =(melvania.lib.RelPRVClasses.SYNTHESIZERType) cbt;
                        // Synthesizers are keyed by their MODULE_ADDR text instead of the member
                        // name. They are added here, and continue skips the shared Add below,
                        // which keys by sd.Name.
                        string name =  st.MODULE_ADDR.ToString();
                        sd = new FSynthStationDescriptionEx(name, st, _cbp);
                        m_ht.Add(name, sd);
                        continue;
                    }
                    else if (cbt is INCLINOMETERType)
                    {
                        sd = new StationDescription(n, cbt, _cbp);
                    }
                    else
                    {

                        // Any CBUS station type not listed above stops construction, and the
                        // message gives the member that held it.
                        throw new System.Exception("invalid station:"+n );
                    }
                    // Hashtable.Add throws ArgumentException when two stations produce the same
                    // key, so keys must be unique across the processor.
                    m_ht.Add(sd.Name, sd);
                }

            }
        }

        #region IProcessorDescr Members

        /// <summary>
        /// Returns the table itself, so any change a caller makes to it is seen by GetStation.
        /// </summary>
        public virtual System.Collections.Hashtable StationsDescriptions
        {
            get { return m_ht; }
        }

        /// <summary>
        /// Returns null for an unknown name, because the Hashtable indexer yields null for a
        /// missing key. It also returns null for an entry that is not an IStationDescription.
        /// </summary>
        public virtual melvania.lib.Interfaces.IStationDescription GetStation(string name)
        {
            return m_ht[name] as melvania.lib.Interfaces.IStationDescription;
        }
        #endregion
    }
}
