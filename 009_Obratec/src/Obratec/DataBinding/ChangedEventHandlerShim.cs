using System;
using System.Reflection;

namespace Obratec.DataBinding
{
	/// <summary>
	/// Holds the target of a ChangedEventHandler weakly, so a subscription does not keep the
	/// subscriber alive; once it is collected the events are dropped.
	/// </summary>
	public class ChangedEventHandlerShim
	{
		private WeakReference _target;
		private MethodInfo _method;

		private ChangedEventHandlerShim(ChangedEventHandler handler)
		{
			_target = new WeakReference(handler.Target);
			_method = handler.Method;
		}

		public static Delegate Create(ChangedEventHandler handler)
		{
			if (handler.Target == null)
				return handler;
			return new ChangedEventHandler(new ChangedEventHandlerShim(handler).Invoke);
		}

		private void Invoke(IBindingSource sender, string path, EventArgs args)
		{
			object target = _target.Target;
			if (target == null)
				return;
			try
			{
				_method.Invoke(target, new object[] { sender, path, args });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}
}
