using System;
using System.Collections;
using System.Reflection;

namespace Obratec.DataBinding
{
	/// <summary>
	/// Base of the bindable objects. Properties are read and written by path through the indexer,
	/// and a change inside a bindable property value is raised again on this object with the
	/// property's name in front: "Port" on the value of CommSettings arrives as "CommSettings.Port".
	/// </summary>
	[Serializable]
	public class BindingSource : MarshalByRefObject, IBindingSource
	{
		[NonSerialized] private ChangedEventHandler _propertyChanged;
		[NonSerialized] private Hashtable _children;
		[NonSerialized] private ChangedEventHandler _childHandler;
		[ThreadStatic] private static ArrayList _raising;

		public event ChangedEventHandler PropertyChanged
		{
			add
			{
				lock (this)
				{
					_propertyChanged += value;
				}
				HookChildren(null);
			}
			remove
			{
				lock (this)
				{
					_propertyChanged -= value;
				}
			}
		}

		/// <summary>
		/// Raises PropertyChanged for <paramref name="path"/>; a top-level name whose value is
		/// bindable is followed again first, so a replaced value reports its own changes.
		/// </summary>
		protected void RaiseChangedEvent(string path, EventArgs args)
		{
			if (path.IndexOf('.') < 0)
				HookChildren(path);
			ChangedEventHandler handler = _propertyChanged;
			if (handler == null)
				return;
			if (_raising == null)
				_raising = new ArrayList();
			_raising.Add(this);
			try
			{
				handler(this, path, args);
			}
			finally
			{
				_raising.Remove(this);
			}
		}

		/// <summary>
		/// Subscribes to the bindable values of the public properties whose type is bindable (only
		/// <paramref name="name"/>, when given).
		/// </summary>
		private void HookChildren(string name)
		{
			if (_children == null && name != null)
				return;
			foreach (PropertyInfo info in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!typeof(IBindingSource).IsAssignableFrom(info.PropertyType) || info.GetIndexParameters().Length > 0 || !info.CanRead)
					continue;
				if (name != null && info.Name != name)
					continue;
				object value = null;
				try
				{
					value = info.GetValue(this, null);
				}
				catch (TargetInvocationException)
				{
				}
				lock (this)
				{
					if (_children == null)
					{
						_children = new Hashtable();
						_childHandler = new ChangedEventHandler(Child_PropertyChanged);
					}
					IBindingSource old = _children[info.Name] as IBindingSource;
					if (old == value)
						continue;
					if (old != null)
						old.PropertyChanged -= _childHandler;
					_children[info.Name] = value;
					if (value != null && value != this)
						((IBindingSource)value).PropertyChanged += _childHandler;
				}
			}
		}

		private void Child_PropertyChanged(IBindingSource sender, string path, EventArgs args)
		{
			// A change that comes back round to an object already raising on this thread is not
			// passed on again, so two objects that hold each other do not loop.
			if (_raising != null && _raising.Contains(this))
				return;
			string prefix = null;
			lock (this)
			{
				foreach (DictionaryEntry child in _children)
					if (child.Value == sender)
						prefix = (string)child.Key;
			}
			if (prefix != null)
				RaiseChangedEvent(prefix + "." + path, args);
		}

		public object this[string path]
		{
			get
			{
				object owner = this;
				object[] parameters = new object[] { };
				PropertyInfo info = ResolvePath(ref owner, path, ref parameters);
				if (info == null)
					throw new ArgumentException(String.Format("Property {0} not found on {1}", path, GetType().Name));
				return info.GetValue(owner, parameters);
			}
			set
			{
				object owner = this;
				object[] parameters = new object[] { };
				PropertyInfo info = ResolvePath(ref owner, path, ref parameters);
				if (info == null)
					throw new ArgumentException(String.Format("Property {0} not found on {1}", path, GetType().Name));
				info.SetValue(owner, value, parameters);
			}
		}

		public BindingProperty GetProperty(string name)
		{
			return new BindingProperty(this, name, new object[] { });
		}

		public BindingProperty GetProperty(string name, object[] parameters)
		{
			return new BindingProperty(this, name, parameters);
		}

		public BindingMethod GetMethod(string name, params Type[] argumentTypes)
		{
			MethodInfo method = GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, argumentTypes, null);
			if (method == null)
				throw new ArgumentException(String.Format("Method {0} not found on {1}", name, GetType().Name));
			return new BindingMethod(this, method);
		}

		internal static PropertyInfo ResolvePath(ref object owner, string path, object[] parameters)
		{
			return ResolvePath(ref owner, path, ref parameters);
		}

		/// <summary>
		/// Walks "A.B[3].C" from <paramref name="owner"/>: on return owner holds the object of the
		/// last step and parameters its index ("3" becomes an int, other indexes stay strings).
		/// </summary>
		internal static PropertyInfo ResolvePath(ref object owner, string path, ref object[] parameters)
		{
			PathEntry[] entries = PathEntry.SplitPath(path);
			PropertyInfo result = null;
			for (int i = 0; i < entries.Length && owner != null; i++)
			{
				object[] index = parameters;
				if (entries[i].Parameter.Length > 0)
				{
					int number;
					index = int.TryParse(entries[i].Parameter, out number) ? new object[] { number } : new object[] { entries[i].Parameter };
				}
				else if (i < entries.Length - 1)
				{
					index = new object[] { };
				}
				string name = entries[i].Name.Length == 0 ? "Item" : entries[i].Name;
				result = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance, null, null, Type.GetTypeArray(index), null);
				if (result == null)
					return null;
				if (i < entries.Length - 1)
					owner = result.GetValue(owner, index);
				else
					parameters = index;
			}
			return result;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
