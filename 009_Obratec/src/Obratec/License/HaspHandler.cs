/*
 * Tracks which license keys are plugged in and turns their arrival or removal into a queue of
 * license changes. ScanLicenseChanges compares the keys found on ManagedHasp.AvailablePorts with
 * ConnectedHaspKeys. It queues an Add entry for every license on a new key and a Remove entry for
 * every license on a vanished key, then raises Changed when the queue is non-empty. A one-shot
 * timer repeats the scan, and a consumer drains the queue through Changes, both under lock(this).
 */
using Obratec.Core;
using Obratec.Logging;
using System;
using System.Collections;
using System.Reflection;
using System.Timers;

namespace Obratec.License
{
	public class HaspHandler : ILicenseHandler, IDisposable
	{
        #region Private Fields
      [NonSerialized]
		private Log vtkLog;
		private ArrayList LicensesAvailable;
		private ArrayList LicensesChange;
		private ArrayList ConnectedHaspKeys;

		private Timer checkLicensesTimer;
		private int checkLicensesDelay;
        #endregion 
        #region "Constructor"

		public HaspHandler(string password)
		{
			vtkLog = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
			LicensesAvailable = new ArrayList();
			LicensesChange = new ArrayList();
			ConnectedHaspKeys = new ArrayList();
			Password = password;

			checkLicensesDelay = 5000;
			checkLicensesTimer = new Timer(checkLicensesDelay);
			checkLicensesTimer.Elapsed += new ElapsedEventHandler(CheckLicensesEvent);
			// With AutoReset off the timer fires once; CheckLicensesEvent re-enables it in its
			// finally block, so scans never overlap and each starts about 5 seconds after the
			// previous one ends, even if that one threw.
			checkLicensesTimer.AutoReset = false;
			checkLicensesTimer.Enabled = true;

			// This first scan runs before anyone can subscribe to Changed, so its entries stay
			// queued until a consumer reads Changes.
			ScanLicenseChanges();
		}
        #endregion 
        #region "Properties"

		public int CheckLicensesDelay
		{
			get { return checkLicensesDelay; }
			set { checkLicensesDelay = value; }
		}
		public event LicensesChangedEventHandler Changed;
		public string Password
		{
			set
			{
				// Expects two dot-separated integers; fewer than two parts or non-numeric text
				// makes this setter throw.
				string[] pass = value.Split('.');
				ManagedHasp.set_Pass(Convert.ToInt32(pass[0]), Convert.ToInt32(pass[1]));
			}
		}
		public string Name
		{
			get { return "Hasp"; }
		}
		public ArrayList Available
		{
			get { return LicensesAvailable; }
			set {}
		}
		public ArrayList Changes
		{
			get
			{
				ArrayList result;

				lock(this)
				{
					// Copying and clearing under the same lock hands each queued change out
					// exactly once.
					result = LicensesChange.Clone() as ArrayList;
					LicensesChange.Clear();
				}
				return result;
			}
		}
		public string[] SourceAddresses
		{
			get { return null; }
		}
        #endregion 
        #region "Methods"

		public void Dispose()
		{
			checkLicensesTimer.Dispose();
		}
		public void ScanLicenseChanges()
		{
			vtkLog.Info("Scanning license changes");

			ArrayList foundKeys = new ArrayList();
			lock(this)
			{
				foreach(int portId in ManagedHasp.AvailablePorts)
				{
					LicenseHaspKey hasp = new LicenseHaspKey(portId, 0);

					foundKeys.Add(hasp);
					// Contains relies on LicenseHaspKey.Equals, which compares Ids, so a known key
					// is recognised even though a fresh object was built for it.
					if(!ConnectedHaspKeys.Contains(hasp))
					{
						hasp.LoadLicenses();
						foreach(LicenseInfo licInfo in hasp.Licenses)
						{
							LicensesChange.Add(new LicenseInfo(licInfo.Id, 
															   licInfo.Count, 
															   LicenseStatus.Add, 
															   licInfo.Expire, 
															   licInfo.Floating,
															   hasp.ToString()));
						}
						ConnectedHaspKeys.Add(hasp);
					}
				}

				// Walks backwards so RemoveAt does not shift entries not yet visited.
				for(int i = ConnectedHaspKeys.Count - 1; i >= 0; i--)
				{
					if(!foundKeys.Contains(ConnectedHaspKeys[i] as LicenseHaspKey))
					{
						foreach(LicenseInfo licInfo in (ConnectedHaspKeys[i] as LicenseHaspKey).Licenses)
						{
							LicensesChange.Add(new LicenseInfo(licInfo.Id, 
															   licInfo.Count, 
															   LicenseStatus.Remove,
															   licInfo.Expire,
															   licInfo.Floating,
															   ConnectedHaspKeys[i].ToString()));
						}
						ConnectedHaspKeys.RemoveAt(i);
					}
				}

				if(LicensesChange.Count > 0)
				{
					vtkLog.Info("Notifying license changes to registered objects");
					// Changed is raised while the lock is held; a subscriber that reads Changes on
					// the same thread re-enters it, since Monitor locks are reentrant.
					if(Changed != null)
						Changed(this, EventArgs.Empty);
				}
			}
		}
		private void CheckLicensesEvent(object source, ElapsedEventArgs e)
		{
			try
			{
				try{ScanLicenseChanges();}
				catch(Exception exc)
				{
					vtkLog.Error("Exception Caught: ", exc);
				}
			}
			finally
			{
				checkLicensesTimer.Enabled = true;
			}
		}
        #endregion 
	}
}
