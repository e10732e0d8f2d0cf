/*
 * A station on the CBUS bus that supports enabling a BA87 download. Enabling the download
 * deactivates the station and then activates it again, each with zero arguments.
 */
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class CBUS_BA87ADC : CBUSStationBase, IBA87Download
    {
        public CBUS_BA87ADC(ICommunicationModule mm, int _adr, string _name)
            : base(mm, _adr, _name)
        {
        }

        /// <summary>
        /// The default station uses address 2 and the name BA87ADC.
        /// </summary>
        public CBUS_BA87ADC(ICommunicationModule mm)
            : this(mm, 2, "BA87ADC")
        {
        }

        #region IBA87Download Members

        public void EnableBA87Download()
        {
            Deactivate(0, 0);
            Activate(0, 0);
        }

        #endregion
    }

}
