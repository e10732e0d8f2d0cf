using System;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// The CBUS subsystem hangs on 16-bit port of the FPDSP subsystem , 
    /// with the processor address map at 0x2000 -- 0x3FFF (see Technical Manual, Section 21.7.2 for details.) - 
    /// The station modules are IntelFLASH, MicroErase, NoVal, SelfTest, Master - the rest are 
    /// dependent on the installation hardware set. 
    /// General station-handling conventions are outlined in Technical Manual, Section 21.7.4.
    /// </summary>
    public class CBUSStation : melvania.sc.HWCore.CBUSStationBase
    {
        const int timeout = 100;

        public int FIRMWARE_VER;    /* Firmware Version */
        public int FIRMWARE_CSM;    /* Firmware Control Sum */
        public CBUSModule parent; /* parent system controller*/

        public override string FullName
        {
            get
            {
                // Requires parent to be set; the name is the parent's full name plus this
                // station's name.
                return string.Format("{0}.{1}", parent.FullName, Name);
            }
        }

        bool _EmulationMode = false;
        public bool EmulationMode
        {
            // True when this station or its parent is in emulation. Setting false does not clear
            // the parent's mode.
            get { return _EmulationMode  || parent.EmulationMode; }
            set { _EmulationMode = value; }
        }


        /// <summary>
        /// For example 0x1234 gives 0x34.
        /// </summary>
        static private uint b(int x)
        {  /* returns right 8 bits */
            return (uint)(x & 0xFF);
        }

        public CBUSStation(CBUSModule mm)
            : base(ModuleManager.Instance.GetCommunicationModule().m_digital, 0)
        {
            parent = mm;
        }
        /// <summary>
        /// The copy takes address, name, firmware data, CBUS_ID and Diag, and is always put into
        /// emulation.
        /// </summary>
        public CBUSStation(CBUSStation _st)
            : base(ModuleManager.Instance.GetCommunicationModule(), _st.StationAddress, _st.StationName)
        {
            parent = _st.parent;
            FIRMWARE_VER = _st.FIRMWARE_VER;
            FIRMWARE_CSM = _st.FIRMWARE_CSM;
            CBUS_ID = _st.CBUS_ID;
            _EmulationMode = true;
            Diag = _st.Diag;
        }

        public System.Collections.Hashtable HParameters = new System.Collections.Hashtable();
        public void Register(CBUSHParameter par)
        {
            // Hashtable.Add throws on a duplicate or null name, so each parameter name registers
            // once per station.
            HParameters.Add(par.Name, par);
        }
        public static bool trace = true;

        /// <summary>
        /// These base hooks do nothing; CheckMicrocodeVersion returns null.
        /// </summary>
        public virtual void InitializeParametersFromIV() { }
        public virtual void DumpDefaultParameters() { }
        public virtual void DownloadParameters() { }
        public virtual void QueryParameters() { }
        public virtual string CheckMicrocodeVersion() { return null; }
    }
}
