using System;
using System.Reflection;

namespace Obratec.Presenter.ProjectionController
{
	/// <summary>
	/// Holds the target of an EventHandler weakly, as ChangedEventHandlerShim does, so a
	/// subscription does not keep the synchronizer alive.
	/// </summary>
	public class EventHandlerShim
	{
		private WeakReference _target;
		private MethodInfo _method;

		private EventHandlerShim(EventHandler handler)
		{
			_target = new WeakReference(handler.Target);
			_method = handler.Method;
		}

		public static EventHandler Create(EventHandler handler)
		{
			if (handler.Target == null)
				return handler;
			return new EventHandler(new EventHandlerShim(handler).Invoke);
		}

		private void Invoke(object sender, EventArgs e)
		{
			object target = _target.Target;
			if (target == null)
				return;
			try
			{
				_method.Invoke(target, new object[] { sender, e });
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}
	}
}
