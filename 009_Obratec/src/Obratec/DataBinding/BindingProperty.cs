using System;
using System.Collections;
using System.Reflection;

namespace Obratec.DataBinding
{
	/// <summary>
	/// The paths of the parent's change events that tell a binding its member changed.
	/// </summary>
	public class BindingEventSet
	{
		private object _parent;
		private ArrayList _propertyChanged = ArrayList.Synchronized(new ArrayList());

		public BindingEventSet(object parent)
		{
			_parent = parent;
		}

		public void AddPropertyChanged(string path)
		{
			if (!_propertyChanged.Contains(path))
				_propertyChanged.Add(path);
		}

		public bool HasPropertyChanged(string path)
		{
			return _propertyChanged.Contains(path);
		}
	}

	/// <summary>
	/// A property reached by a path from a bindable parent; the path is resolved on each access, so
	/// a replaced intermediate object is followed.
	/// </summary>
	public class BindingProperty : IBindingMember
	{
		private IBindingSource _parent;
		private string _name;
		private object[] _parameters;
		private BindingEventSet _events;

		public BindingProperty(IBindingSource parent, string name, object[] parameters)
		{
			_parent = parent;
			_name = name;
			_parameters = parameters == null ? new object[] { } : parameters;
			_events = new BindingEventSet(parent);
			object owner = parent;
			if (BindingSource.ResolvePath(ref owner, name, _parameters) == null)
				throw new ArgumentException(String.Format("Property {0} not found on {1}", name, parent.GetType().Name));
		}

		public string Name
		{
			get { return _name; }
		}

		public object Parent
		{
			get { return _parent; }
		}

		public BindingEventSet Events
		{
			get { return _events; }
		}

		public object Value
		{
			get
			{
				object owner = _parent;
				object[] parameters = _parameters;
				PropertyInfo info = BindingSource.ResolvePath(ref owner, _name, ref parameters);
				return info.GetValue(owner, parameters);
			}
			set
			{
				object owner = _parent;
				object[] parameters = _parameters;
				PropertyInfo info = BindingSource.ResolvePath(ref owner, _name, ref parameters);
				info.SetValue(owner, value, parameters);
			}
		}

		public bool CanWrite
		{
			get
			{
				object owner = _parent;
				PropertyInfo info = BindingSource.ResolvePath(ref owner, _name, _parameters);
				return info != null && info.CanWrite;
			}
		}

		public override string ToString()
		{
			return _name;
		}
	}

	/// <summary>
	/// A method of a bindable object, found by name and argument types.
	/// </summary>
	public class BindingMethod
	{
		private object _target;
		private MethodInfo _method;

		public BindingMethod(object target, MethodInfo method)
		{
			_target = target;
			_method = method;
		}

		public object Invoke(params object[] arguments)
		{
			return _method.Invoke(_target, arguments);
		}
	}
}
