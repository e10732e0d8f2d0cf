using System;
using System.IO.Ports;
using System.Collections;
using Obratec.Resources;
using Obratec.DataBinding;
using System.ComponentModel;
using LedConnections;
using Obratec.Connections;
using Obratec.Connections.Multicast;

namespace Led
{
	/// <summary>
    /// The LedDisplayConfig class defines the connection configuration data for a Led sign. 
    /// The LedManager class will create a Led sign based on the information in the instance of this class.
	/// </summary>
	public class LedDisplayConfig
	{
		private LedControls.LedDisplay.ConnectMode _connectMode;
		private SerialSettings _commSettings;
		private NetworkSettings _networkSettings;
		private int _address;
        private string _name;
        private string _host;

        public LedDisplayConfig(string LedName, int Id, string host)
        {
            _commSettings = new SerialSettings();
            _networkSettings = new NetworkSettings();
           
            _address = -1;
            _host = "";

            _name = LedName;
            _address=Id;
            _host = host;
        }

		/// <summary>
		/// Name of Led configuration
		/// </summary>
		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}

		/// <summary>
		/// Id of the Led Sign
		/// </summary>
		public int Address
		{
			get{return _address;}
			set{_address = value;}
		}

		/// <summary>
		/// Serial connection settings
		/// </summary>
		public SerialSettings CommSettings
		{
			get{return _commSettings;}
			set{_commSettings = value;}
		}

		/// <summary>
		/// Network connection settings
		/// </summary>
		public NetworkSettings NetSettings
		{
			get{return _networkSettings;}
			set{_networkSettings = value;}
		}

		/// <summary>
		/// Communication mode: Network or Serial
		/// </summary>
		public LedControls.LedDisplay.ConnectMode ConnectionMode
		{
			get{return _connectMode;}
			set{_connectMode = value;}
		}

        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }
    }
	/// <summary>
	/// A resource manager for led integration. 
	/// </summary>
	public class LedManager:ResourceManager
	{
		private Hashtable myLedConfigs;
		/// <summary>
		/// Contains an instance of the shared multicast udp connection
		/// </summary>
        private MulticastConnection myConnection;

        public event AsyncExceptionHandler CommunicationException;

		public LedManager() : base(typeof(LedControls.LedDisplay))
		{
			myLedConfigs = Hashtable.Synchronized(new Hashtable());
		}

		/// <summary>
		/// Adds a shared multicast udp connection to the Led manager. 
		/// The connection is persistent for all Led signs configured.
		/// Therefore to add a UDP connection it is necessary to use the AddMulticastConnection method.
		/// </summary>
		/// <param name="connection">The shared multicast udp connection.</param>
		public void AddMulticastConnection(MulticastConnection connection)
		{
			// Exceptions raised by the shared link are passed to CommunicationException
			// subscribers through connection_CausedException.
			this.myConnection = connection;
            ((UdpConnection)myConnection).CausedException += new AsyncExceptionHandler(connection_CausedException);
			((BindingList)this.MulticastConnections).Add(myConnection);
		}

		/// <summary>
		/// Creates a new Led display configuration
		/// </summary>
		/// <param name="name">The new Led display configuration name</param>
		public void Create(string name)
		{
			// The lock keeps two concurrent Create calls for the same name from both adding it. An
			// existing name is left untouched.
			lock(myLedConfigs.SyncRoot)
			{
				if(!myLedConfigs.Contains(name))
				{
					// An address of -1 and an empty host mean no sign id or host is set yet.
					// ConnectionMode stays at its enum default.
					LedDisplayConfig config = new LedDisplayConfig(name,-1, "");
					myLedConfigs[name] = config;
					AddLocalResource(name);
				}
			}
		}

		/// <summary>
		/// Create a new Led display configuration using serial settings
		/// </summary>
		/// <param name="LedName">The name of the new Led display configuration</param>
		/// <param name="Id">The id of the new Led display configuration</param>
		/// <param name="host">The resource host for the new Led display configuration</param>
		/// <param name="connection">The serial port communication settings</param>
        public void Create(string LedName, int Id, string host, ILedConnection connection)
		{
			lock(myLedConfigs.SyncRoot)
			{
				if(!myLedConfigs.Contains(LedName))
				{
                    LedDisplayConfig config = new LedDisplayConfig(LedName, Id, host);
                    // Settings are copied field by field into the config's own settings objects. A
                    // connection of neither type leaves the mode at its default and the settings
                    // empty.
                    if (connection is LedSerialConnection)
                    {
                    	config.ConnectionMode = LedControls.LedDisplay.ConnectMode.Serial;
                    	config.CommSettings.CommBaudRate = connection.SerialPortSettings.CommBaudRate;
						config.CommSettings.CommDataBits = connection.SerialPortSettings.CommDataBits;
						config.CommSettings.CommParity = connection.SerialPortSettings.CommParity;
						config.CommSettings.CommPort = connection.SerialPortSettings.CommPort;
						config.CommSettings.CommStopBits = connection.SerialPortSettings.CommStopBits;
						config.CommSettings.ReadingTimeOut = connection.SerialPortSettings.ReadingTimeOut;
                    }
					if(connection is LedNetworkConnection)
					{
						config.ConnectionMode = LedControls.LedDisplay.ConnectMode.Network;
						config.NetSettings.IPAddress = connection.NetworkConnectionSettings.IPAddress;
						config.NetSettings.PortNumber = connection.NetworkConnectionSettings.PortNumber;
						config.NetSettings.ReadingTimeOut = connection.NetworkConnectionSettings.ReadingTimeOut;
					}
                    // An empty host, or this manager's own address, counts as local. The sign is
                    // registered as a local resource and its host is normalised to HostAddress.
                    // Configs for other hosts are stored but not registered here.
                    if (config.Host == "" || config.Host == base.HostAddress)
                    {
                        AddLocalResource(LedName);
                        config.Host = base.HostAddress;
                    }
					myLedConfigs[LedName] = config;
				}
			}
		}

		public void Remove(string name)
		{
			// Removal goes through Lease, so a missing network sign is built again before it is
			// disposed. If no sign comes back, the config is kept.
			LedControls.LedDisplay led  = Lease(name);
			if(led!= null)
			{
				led.Dispose();
				RemoveLocalResource(name);
				lock(myLedConfigs.SyncRoot)
					myLedConfigs.Remove(name);
			}
		}
		
		/// <summary>
		/// The event is raised with this manager as sender and the original args. With no
		/// subscribers the failure is dropped.
		/// </summary>
		private void connection_CausedException(object sender, AsyncExceptionEventArgs args)
        {
            if (CommunicationException != null)
                CommunicationException(this, args);
        }

        /// <summary>
        /// Creates a Led display resource
        /// </summary>
        /// <param name="name">The name of the configuration to create the instance</param>
		protected override IResource CreateResource(string name)
		{
			// An unknown name throws ArgumentException instead of returning null.
			lock (myLedConfigs.SyncRoot)
			{
				LedDisplayConfig resourceConfig = myLedConfigs[name] as LedDisplayConfig;
				if (resourceConfig != null)
                    return  new LedControls.LedDisplay(resourceConfig,base.HostAddress);
				throw new ArgumentException("Led sign not found:","name");
			}
		}

		/// <summary>
		/// Leases an instance of LedControls.LedDisplay resource
		/// </summary>
		/// <param name="resourcename">The configuration name the resource is based on.</param>
		public new LedControls.LedDisplay Lease(string resourcename)
		{
			LedControls.LedDisplay led =(LedControls.LedDisplay) base.Lease(resourcename);
			if(led == null)
			{
				LedDisplayConfig _config = myLedConfigs[resourcename] as LedDisplayConfig;
				if(_config!=null)
				{
					// Only network signs are rebuilt. A missing serial sign returns null.
					if(_config.ConnectionMode == LedControls.LedDisplay.ConnectMode.Network)
					{
						//Recreate led not found
						lock(myLedConfigs.SyncRoot)
						{
							myLedConfigs.Remove(resourcename);
							// The old entry must be removed first, because Create skips names that are
							// already present. Passing HostAddress makes the rebuilt sign local. Only
							// the IP address and port are carried over.
							Create(_config.Name,_config.Address,base.HostAddress,new LedNetworkConnection(_config.NetSettings.IPAddress,_config.NetSettings.PortNumber));
						}
						do{}
						while(!IsAvailable(resourcename));
						// The sign is leased again through this method, so the sharing step below
						// also applies to it.
						led = Lease(resourcename);
					}
				}
			}
			if(led!=null)
			{
				// Only the first user of a sign switches it to shared mode. Later leases skip
				// this.
				if(led.UserCount == 0)
					led.ShareResource();
			}
			return led;
		}
		
		public bool IsAvailable(string name)
		{
			return true;
		}

		public string[] AvailableResources()
		{
			return null;
		}
	}
}
