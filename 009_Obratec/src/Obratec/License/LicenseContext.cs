/*
 * Connects license keys to the resource system and to remoting contexts. LicenseManager subscribes
 * to each ILicenseHandler, turns every reported license unit into a named local resource
 * "<name>.F.<n>" or "<name>.L.<n>", hands them out through Lease, and follows each leased one
 * until it is disposed. LicenseAttribute and LicenseProperty place a LicenseProperty, and through
 * it a LicenseSink, into the context of an object built with the attribute. A license lost while
 * leased is only marked Expired and deleted when the lease ends; one regained before then clears
 * the mark instead of adding a resource.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using Obratec.Core;
using Obratec.Logging;

namespace Obratec.License
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class LicenseAttribute : ContextAttribute
	{

		private string lostLicenseNotificationPropertyName;
        #region "Constructor"
 
		public LicenseAttribute() : this("")
		{
		}

		/// <summary>
		/// The argument becomes both the ContextAttribute name checked in IsContextOK and the
		/// notification property name passed on to LicenseSink.
		/// </summary>
		public LicenseAttribute(string lostLicenseNotificationPropertyName) : base(lostLicenseNotificationPropertyName)
		{
			this.lostLicenseNotificationPropertyName = 
				lostLicenseNotificationPropertyName;
		}
		
		~LicenseAttribute()
		{
		}
		
		public override void GetPropertiesForNewContext(
			IConstructionCallMessage msg)
		{
			IContextProperty property = new LicenseProperty(
				lostLicenseNotificationPropertyName);

			// Each new context gets its own LicenseProperty, which contributes the LicenseSink
			// that wraps the server-side message chain.
			msg.ContextProperties.Add(property);
		}
		/// <summary>
		/// Check if context satisfies this attribute.
		/// </summary>
		/// <param name="ctx">Context to check.</param>
		/// <param name="msg">Construction request message.</param>
		public override bool IsContextOK(
			Context ctx, 
			IConstructionCallMessage msg)
		{
			LicenseProperty p = null;
				
			p = ctx.GetProperty(
				"License Property") as LicenseProperty;
				
			if (p == null)
			{
				return false;
			}

			// LicenseProperty names itself "License Property", so an existing context is accepted
			// only when this attribute's name equals that Name; otherwise remoting builds a new
			// context.
			bool valid = Name == p.Name;

			return valid;
		}
        #endregion 
	}

	[Serializable]
	public class LicenseDisposedEventArgs : EventArgs
	{
        #region "Constructor"
		public LicenseDisposedEventArgs()
		{
		}
        #endregion 
	}

	public class LicenseManager : Obratec.Resources.ResourceManager
	{
        #region Private Fields
        [NonSerialized]
		private Log vtkLog;

		private ArrayList Handlers;
		private ArrayList LeasedResources;
		private Hashtable Keys;
		private Hashtable LicenseName;
        #endregion 
        #region "Constructor"
		/// <summary>
		/// Takes the licence resources from the handlers; licenseNames maps a licence id (short)
		/// to the name its resources carry, the short type name of the licensed class.
		/// </summary>
		public LicenseManager(Hashtable licenseNames, params ILicenseHandler[] handlers) : base(typeof(LicenseResource))
		{
			vtkLog = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
			Handlers = new ArrayList();
			LeasedResources = new ArrayList();
			LicenseName = licenseNames;
			foreach(ILicenseHandler handler in handlers)
			{
				Handlers.Add(handler);
				handler.Changed += new LicensesChangedEventHandler(OnLicensesChanged);
				// Changes queued by the handler's first scan, before this subscription.
				OnLicensesChanged(handler, EventArgs.Empty);
			}
		}
        #endregion 
        #region "Methods"
		private void OnLicensesChanged(object sender, EventArgs e)
		{
			if(sender is ILicenseHandler)
			{
				ILicenseHandler Handler = sender as ILicenseHandler;

				// Reading Changes drains the handler's queue, so each change is applied once even
				// though the constructor also calls this method.
				foreach(LicenseInfo licInfo in Handler.Changes)
				{
					switch(licInfo.Status)
					{
						case LicenseStatus.Add :
							// One resource per counted unit: an Add of count 2 for a non-floating
							// license whose id maps to "Cutter" calls AddResource("Cutter.L")
							// twice, giving "Cutter.L.0" and "Cutter.L.1" if neither exists; an id
							// missing from LicenseName yields just ".L" or ".F".
							for(int c = 0; c < licInfo.Count; c++)
							{
								if(licInfo.Floating)
								{
									AddResource((LicenseName[licInfo.Id] as string) + ".F");
								}
								else
								{
									AddResource((LicenseName[licInfo.Id] as string) + ".L");
								}
							}
							break;
						case LicenseStatus.Remove :
							for(int c = 0; c < licInfo.Count; c++)
							{
								if(licInfo.Floating)
								{
									RemoveResource((LicenseName[licInfo.Id] as string) + ".F");
								}
								else
								{
									RemoveResource((LicenseName[licInfo.Id] as string) + ".L");
								}
							}
							break;
					}
				}
			}
		}
		protected override Obratec.Resources.ConfigMessage ReadConfig()
		{
			ArrayList availablenames = new ArrayList();
			ArrayList removednames = new ArrayList();

			Obratec.Resources.ConfigMessage configmessage = base.ReadConfig();

			foreach(string name in configmessage.AvailableNames)
			{
				// Names containing ".L." are dropped from both lists, so the returned message
				// carries the ".F." resources but none of the ".L." ones.
				if(name.LastIndexOf(".L.") == -1)
					availablenames.Add(name);
			}
			
			foreach(string name in configmessage.RemovedNames)
			{
				if(name.LastIndexOf(".L.") == -1)
					removednames.Add(name);
			}
			
			Obratec.Resources.ConfigMessage result = new Obratec.Resources.ConfigMessage(
				configmessage.HostURI, 
				availablenames.ToArray(typeof(string)) as string[], 
				removednames.ToArray(typeof(string)) as string[]);

			return result;
		}
        #endregion
        #region "Events"
		private void Resource_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string propertyPath, System.EventArgs arguments)
		{
			LicenseResource resource = sender as LicenseResource;
			// Only a disposal notice ends tracking: the handler is unhooked, the resource
			// forgotten, and a license marked Expired while leased is deleted only now.
			if(arguments is LicenseDisposedEventArgs)
			{
				(resource as Obratec.DataBinding.BindingSource).PropertyChanged -= 
					new Obratec.DataBinding.ChangedEventHandler(Resource_PropertyChanged);
				LeasedResources.Remove(resource);
				if(resource.Expired)
				{
					RemoveLocalResource(resource.Name);
				}
			}
		}
        #endregion
        #region "Methods"
		protected override Obratec.Resources.IResource CreateResource(string name)
		{
			return new LicenseResource(name, HostAddress);
		}
        #endregion 
        #region "Methods"
		private void AddResource(string name)
		{
			if(name == null) return;

			// Check for Expired local resources
			foreach(LicenseResource resource in LeasedResources)
			{
				// A lease marked Expired by RemoveResource is revived here instead of creating a
				// new resource, so the resource count again matches the licenses held.
				if(resource.Name.StartsWith(name + '.'))
				{
					if(resource.Expired)
					{
						resource.Expired = false;
						return;
					}
				}
			}

			int i = 0;
			string resName = name + "." + i.ToString();
			// Takes the lowest unused suffix among local resources: with "X.L.0" and "X.L.1"
			// present the new one is "X.L.2", and a gap left by a removal is reused.
			while(Array.IndexOf(Resources.Local, resName) != -1)
			{
				i++;
				resName = name + "." + i.ToString();
			}

			AddLocalResource(resName);
		}
		private void RemoveResource(string name)
		{
			bool found = false;
			// Removes one free local resource with the prefix first; only when none is free is a
			// leased one marked Expired, leaving its holder in place until it disposes it.
			foreach(string resource in Resources.Local)
			{
				if(resource.StartsWith(name + '.'))
				{
					found = true;
					RemoveLocalResource(resource);
					vtkLog.Info("Removing resource: " + resource);
					break;
				}
			}

			if(!found)
			{
				foreach(LicenseResource resource in LeasedResources)
				{
					if(resource.Name.StartsWith(name + '.'))
					{
						if(!resource.Expired)
						{
							resource.Expired = true;
							break;
						}
					}
				}
			}
		}
		public new Obratec.Resources.Resource Lease(string resourceName)
		{
			foreach(string resName in Resources.Available)
			{
				// Prefix match, so "Cutter" may return a floating or a local unit; the first match
				// ends the search even when base.Lease returns null for it.
				if(resName.StartsWith(resourceName))
				{
					Obratec.Resources.IResource leased = base.Lease(resName);
					if(leased != null)
					{
						(leased as Obratec.DataBinding.IBindingSource).PropertyChanged += new	Obratec.DataBinding.ChangedEventHandler(Resource_PropertyChanged);
						LeasedResources.Add(leased);
					}

					return leased as Obratec.Resources.Resource;
				}
			}
			return null;
		}
        #endregion 
	}

	public class LicenseProperty : IContextProperty, IContributeServerContextSink
	{
		private string name;
		protected string lostLicenseNotificationPropertyName;
        #region "Constructor"
		public LicenseProperty(string lostLicenseNotificationPropertyName)
		{
			name = "License Property";
			this.lostLicenseNotificationPropertyName = 
				lostLicenseNotificationPropertyName;
		}
        #endregion
        #region "Methods"
		public IMessageSink GetServerContextSink(IMessageSink nextSink)
		{
			IMessageSink sink = new LicenseSink(
				nextSink, 
				lostLicenseNotificationPropertyName);

			return sink;
		}
		public bool IsNewContextOK(Context newCtx)
		{
			LicenseProperty p = null;
				
			p = newCtx.GetProperty(
				"License Property") as LicenseProperty;
				
			if (p == null)
			{
				return false;
			}
					
			bool valid = Name == p.Name;

			return valid;
		}
		public void Freeze(Context newContext)
		{
		}
        #endregion 
        #region "Properties"
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
		#endregion 
	}
}
