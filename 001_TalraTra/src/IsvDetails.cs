using System;
using Brimeto.Ssi.DriverManagement;

namespace TalraTra
{
    /// <summary>
    /// "IsvDetails" class provides configuration details for your Interface DLL.
    /// The collection of instances of this class will be passed to the "DriverHandler" and an instance matching the provided
    /// "ApplicationId" string (see Resources\PluginConfig.xml) will be used to download and configure the Interface DLL
    /// </summary>
    class IsvDetails : IIsvDetails
    {
        /// <summary>
        /// The Name of the vendor that develps the Interface DLL.
        /// The name is used purely for UI and no further logic specified by the system is bound to the value.
        /// </summary>
        public string IsvName { get { return "Sample Survey Software"; } }
        /// <summary>
        /// GUID that serves as an ID for identification purposes by the system logic of downloading and configuring the Interface DLL.
        /// The string value specified is expected to match the values provided with the "PluginConfig.xml" file inside the project.
        /// </summary>
        public string ApplicationId { get { return "00000000-0000-0000-0000-000000000000"; } }
    }
}
