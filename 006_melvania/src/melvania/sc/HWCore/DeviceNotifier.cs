/*
 * Tracks a list of INotifiable devices and tells them, through WMI, when USB devices appear and
 * disappear. Start calls OnNotificationStart on each non-null device. It then offers every
 * existing USB device (class GUID, device ID) to each one through OnConnect, and finally starts
 * two watchers that poll every second for creation and deletion events. Arrival events repeat the
 * OnConnect offer, and removal events parse the device ID from the object path and call
 * OnDisconnect. When a device reports a change, OnDeviceChanged fires with true for connect and
 * false for disconnect. InternalStop detaches the watchers and calls OnNotificationStop on every
 * device.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Collections;

using System.Runtime.InteropServices;

using melvania.sc.ScanLib;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Common handler for all device removals and arrivals.
    /// Special variant of BSBoard device notifier handling only add/remove messages (not used for firmware reload).
    /// </summary>
    public sealed class DeviceNotifier
    {
       
        /// <summary>
        /// Both watchers receive only events whose TargetInstance is a Win32_USBControllerDevice
        /// association. Its Dependent property holds the path of the device itself.
        /// </summary>
        const string wmi_query_condition = "(TargetInstance ISA 'Win32_USBControllerDevice')";
        
        static bool noDriver = false;
        
        ArrayList m_Devices;
        
        ManagementEventWatcher m_ArrivedWatcher;
        ManagementEventWatcher m_RemovedWatcher;

        public event DeviceStateChanged OnDeviceChanged;
        
        public DeviceNotifier()
        {
            m_Devices = new ArrayList();
            m_ArrivedWatcher = null;
            m_RemovedWatcher = null;            
        }

        public static bool HasDriver
        {
            get
            {
                return !noDriver;
            }
        }

        //should NOT be used such a way at all
        //          while notifier is running changes may arrive in middle
        public void AddDevice(INotifiable dev)
        {
         	// Duplicates are found with Contains, which uses Equals, and adding one throws.
         	if(m_Devices.Contains(dev))
                 throw new Exception("DeviceNotifier:Attempt to add device second time");
            m_Devices.Add(dev);
        }
        
        public void RemoveDevice(INotifiable dev)
        {
         	// Removing a device that is not in the list throws rather than being ignored.
         	if(!m_Devices.Contains(dev))
                 throw new Exception("DeviceNotifier:Attempt to remove non-existing device");
		    m_Devices.Remove(dev);
        }
        
        //if an exception is thrown during start it's your responsibility to call
        //  stop to detach already affected devices
		//should NOT be used such a way at all
		//          while notifier is running removeal may occur in a middle
        public void Start()
        {
            foreach (INotifiable dev in m_Devices)
            {
                if (null == dev)
                    continue;
                dev.OnNotificationStart();
            }

            {
                //1. Enumerate USB device dependencies, 
                //                       to get guid of devices existing already
                Dictionary<string, Guid> usb_dev = new Dictionary<string, Guid>();


                // Devices already attached are not reported by the creation watcher, so they are
                // offered here by listing the current associations.
                ManagementClass classInstance =
                    new ManagementClass("Win32_USBControllerDevice");

                ManagementObjectCollection instances = classInstance.GetInstances();
                foreach (ManagementObject it in instances)
                {
                    // Get loads the dependent device's properties. Devices without a ClassGuid are
                    // skipped.
                    using (ManagementObject dep =
                        new ManagementObject(it["Dependent"].ToString()))
                    {
                        dep.Get();
                        Object cg = dep["ClassGuid"];
                        if (null == cg)
                            continue;
                        Guid guid = new Guid(cg.ToString());
                        string devId = dep["DeviceID"].ToString();
                        // Entries are keyed by DeviceID, so a device listed under several
                        // controllers is offered once, with the GUID seen last.
                        usb_dev[devId] = guid;
                    }
                }

                // 2. set watchers to monitor arrive/remove events on feasible USB/FW-enabled devices
                //      notification about arrival lead to call OnConnect
				{
					// The one-second interval is the WMI polling period for the creation and
					// deletion events.
					WqlEventQuery q = 
						new WqlEventQuery("__InstanceCreationEvent", 
						                  new TimeSpan(0, 0, 1),
						                  wmi_query_condition);

                    WqlEventQuery q1 = 
						new WqlEventQuery("__InstanceDeletionEvent", 
						                  new TimeSpan(0, 0, 1),
						                  wmi_query_condition);
					
					//this loop is safe, if you need, you can call
					//OnConnect(...) again without restart of scan_ds even during delivery of non-OK answers
					//Using Stop(...) is in this case 'deadly', because you delete all device handlers
					
					//So every notifier has to store some internal indication about attachment
					foreach (KeyValuePair<string, Guid> usb_dv in usb_dev)
					{
						// Each existing USB device is offered to each registered device, with USB
						// devices in the outer loop.
						foreach (INotifiable dev in m_Devices)
						{
							if (null == dev)
								continue;

                            bool change = false;
							try
							{
								change = dev.OnConnect(usb_dv.Value, usb_dv.Key);
							}
							catch (Exception ex)
							{
								HWEnv.WriteLine("Error: " + ex.Message);
								// InternalStop runs before the rethrow so that devices get
								// OnNotificationStop. The name it returns, if a device failed to
								// stop, is added to the message.
								string results = InternalStop();
								
								throw new Exception(string.Format("DeviceNotifier:Start:OnConnect: {0} {1} {2}",
								                                  dev.Name, usb_dv.Value, results));
							}
                            // The event fires only when a subscriber exists and OnConnect reported
                            // a change.
                            if (OnDeviceChanged != null)
                            {
                                if (change == true)
                                {
                                    HWEnv.WriteLine("Calling OnDeviceChanged");
                                    OnDeviceChanged(dev, true);
                                }
                            }
						}
					}
					
					
					// The arrival watcher has Stopped and Disposed handlers attached, which do
					// nothing, and Dispose removes them again. The removal watcher has none.
					m_ArrivedWatcher = new ManagementEventWatcher(q);
                    m_ArrivedWatcher.Stopped += new StoppedEventHandler(StoppedH);
                    m_ArrivedWatcher.Disposed += new EventHandler(DisposedH);
					m_ArrivedWatcher.EventArrived += OnUsbDevArrived;					
					m_ArrivedWatcher.Start();
                    HWEnv.WriteLine("OnUSBDevArrived added");

					//notification about remove lead to OnDisconnect
					m_RemovedWatcher = new ManagementEventWatcher(q1);
					m_RemovedWatcher.EventArrived += OnFWDevRemoved;					
					m_RemovedWatcher.Start();					
				}
            }
        }
        
        //stop device notification
        //return if any failures
        public void Stop()
        {
            string results = string.Empty;
            try
            {
                results = InternalStop();
            }
            catch (Exception ex)
            {
                HWEnv.WriteLine("Error: " + ex.Message);
                // Only failures from stopping or disposing the watchers reach this catch, because
                // OnNotificationStop failures are handled inside InternalStop.
                throw new Exception("DeviceNotifier:Stop:" + results);
            }
        }


        void StoppedH(object ob, StoppedEventArgs args)
        {
        }
        void DisposedH(object ob, EventArgs args)
        {
        }
        
        #region internal routines
        
        //notification about arrival
        void OnUsbDevArrived(object sender, EventArrivedEventArgs e)
        {
            HWEnv.WriteLine("OnUSBDevArrived");
            // The event's TargetInstance is the association object, and its Dependent value is the
            // WMI path of the new device.
            ManagementBaseObject era = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            using (ManagementObject dep = new ManagementObject(era["Dependent"].ToString()))
            {
                dep.Get();
                Object cg = dep["ClassGuid"];
                if (null == cg)
                    return;
                Guid guid = new Guid(cg.ToString());
                string device_id = dep["DeviceID"].ToString();

                // An exception from OnConnect stops all notification and is thrown out of this
                // event handler, so it does not reach the caller of Start.
                foreach (INotifiable dev in m_Devices)
                {
                    bool change = false;
					try 
					{
                    	change = dev.OnConnect(guid, device_id);
					}
					catch (Exception ex)
					{
                        HWEnv.WriteLine("Error: " + ex.Message);
						string results = InternalStop();
						string ee = "DeviceNotifier:OnUsbDevArrived:OnConnect:" + dev.Name;
						// Stop failures are added only when InternalStop returned a device name.
						if(!results.Equals(string.Empty))
							ee = ee + " Attempt to stop failed:" + results;
						throw new Exception(ee);
					}
                    if (OnDeviceChanged != null)
                    {
                        if (change == true)
                        {
                            HWEnv.WriteLine("Calling OnDeviceChanged");
                            OnDeviceChanged(dev, true);
                        }
                    }

                }
            }
        }
        
        //notification about removal of FW-enabled devices
        void OnFWDevRemoved(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject era = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            using (ManagementObject dep = new ManagementObject(era["Dependent"].ToString()))
            {
                // Get is not called here. The device ID is cut out of the object path text: for a
                // path ending in .DeviceID="A\\B" the quoted part is A\\B, and the doubled
                // backslash becomes one, giving A\B.
                string path = dep.Path.RelativePath;
                string prefix = dep.Path.ClassName + ".DeviceID=\"";
                int p = path.IndexOf(prefix);
                if (p >= 0)
                {
                    p = p + prefix.Length;
                    int pp = path.IndexOf("\"", p);
                    // If the closing quote is missing, the ID runs to the end of the path.
                    if (pp < 0)
                        pp = path.Length;
                    string device_id = path.Substring(p, pp-p);
                    device_id = device_id.Replace("\\\\", "\\");

                    foreach (INotifiable dev in m_Devices)
                    {
                        bool change;
						try 
						{
                        	// Unlike the arrival handler, an exception here is rethrown without
                        	// calling InternalStop.
                        	change = dev.OnDisconnect(device_id);
						}
						catch (Exception ex)
						{
                            HWEnv.WriteLine("Error: " + ex.Message);
							string ee = "DeviceNotifier:OnFWDevRemoved:OnDisconnect:" + dev.Name;
							throw new Exception(ee);
						}
                        if (OnDeviceChanged != null)
                        {
                            if (change == true)
                            {
                                HWEnv.WriteLine("Calling OnDeviceChanged");
                                OnDeviceChanged(dev, false);
                            }
                        }
                    }
                }
            }
        }

        string InternalStop()
        {
            if (m_ArrivedWatcher != null)
            {
                // The handlers are removed before Stop so that no further events reach the devices
                // while the watchers shut down.
                m_ArrivedWatcher.EventArrived -= OnUsbDevArrived;
                m_ArrivedWatcher.Stop();
                m_ArrivedWatcher.Dispose();
                m_ArrivedWatcher = null;
            }
            if (m_RemovedWatcher != null)
            {
                m_RemovedWatcher.EventArrived -= OnFWDevRemoved;
                m_RemovedWatcher.Stop();
                m_RemovedWatcher.Dispose();
                m_RemovedWatcher = null;
            }

            string NonStopped = string.Empty;
            // Every device gets OnNotificationStop even if an earlier one throws. NonStopped is
            // overwritten, so it holds only the name of the last device that failed.
            foreach (INotifiable dev in m_Devices)
            {
                try
                {
                    dev.OnNotificationStop();
                }
                catch (Exception ex)
                {
                    HWEnv.WriteLine("Error: " + ex.Message);
                    NonStopped =  dev.Name;
                }
            }
            return NonStopped;
        }

        #endregion
        public void Dispose()
        {
            // Dispose stops the watchers but does not dispose them, clear the fields or call
            // OnNotificationStop. After InternalStop both fields are null and this does nothing.
            if (m_ArrivedWatcher != null)
            {
                m_ArrivedWatcher.Stopped -= new StoppedEventHandler(StoppedH);
                m_ArrivedWatcher.Disposed -= new EventHandler(DisposedH);
                m_ArrivedWatcher.EventArrived -= OnUsbDevArrived;
                m_ArrivedWatcher.Stop();
            }
            if (m_RemovedWatcher != null)
            {
                m_RemovedWatcher.EventArrived -= OnFWDevRemoved;
                m_RemovedWatcher.Stop();
            }
        }

        /// <summary>
        /// The finalizer calls Dispose, so watchers that are still set are stopped when the object
        /// is collected.
        /// </summary>
        ~DeviceNotifier()
        {
            Dispose();
        }
        
    }
}
