/*
 * Base class for hardware modules. It stores a name and reports emulation mode when either the
 * module's own flag or the global HWDebugging flag is set. It also supplies default hardware hooks
 * for derived modules to override.
 */
using melvania.lib.HWEnv;

using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
    public class ModuleBase : IModuleBase
    {
        #region interface IModuleBase implementation
        public bool EmulationMode
        {
            get
            {
                return _EmulationMode || HWDebugging.EmulationMode;
            }
            // The setter changes only the local flag, so setting false cannot turn off emulation
            // when HWDebugging.EmulationMode is on.
            set
            {
                _EmulationMode = value;
            }

        }
        public ModuleBase(string _name) 
            
        {
            m_name = _name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }
        public string FullName
        {
            get
            {
                return Name;
            }
        }
        public bool IsHardwarePresent;
        public override string ToString()
        {
            return "Module " + Name;
        }
        /// <summary>
        /// By default the presence check returns true, initialization returns false, and scan
        /// preparation returns TimeStamp.Zero.
        /// </summary>
        public virtual bool CheckHardwarePresense() { return true; }	// to be overriden by derivatives
        public virtual bool InitializeHardware() { return false; }	// to be overriden by derivatives
        public virtual TimeStamp PrepareForScan() { return TimeStamp.Zero; }	// scan-synchronizer (for clutter, mirror angle...
        private bool _EmulationMode = false;
        #endregion

        #region protected
        protected string m_name;
        #endregion
    }
}
