/*
 * Binds a source to a sink and also pushes the source to the sink from a background thread at a
 * timed interval, with both sync directions serialized by a mutex. The constructor starts the
 * thread and does one push at once. The thread waits on a dispose event and an interval-changed
 * event, using Interval as its timeout; a timeout runs SourceToSink and logs the outcome, while
 * the interval event only restarts the wait. Dispose signals the thread, gives it three seconds to
 * stop, and then closes the handles.
 */
using System;
using System.Reflection;
using System.Threading;
using Obratec;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.DataBinding;
using Obratec.Logging;

namespace Obratec.Presenter.ProjectionController.PropertySyncs
{
	/// <summary>
	/// Synchronizes one bindable object onto another with time delay
	/// </summary>
	public class TimedBindingSync : BindingSync
	{
        [NonSerialized] Log vtkLog;
		private int _interval;
		private ManualResetEvent _disposedEvent;
		private AutoResetEvent _intervalChangedEvent;
		private Thread _updateSyncThread;
		private Mutex _updateMutex;
		
		public TimedBindingSync(BindingProperty source, BindingProperty sink) : base(source, sink)
		{
            vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());

			// WaitAny treats -1 as an infinite timeout, so no timed pushes happen until an
			// interval is set.
			_interval = -1;

			_updateMutex = new Mutex();
			_disposedEvent = new ManualResetEvent(false);
			_intervalChangedEvent = new AutoResetEvent(false);
			_updateSyncThread = new Thread(new ThreadStart(Updater));
            _updateSyncThread.Name = String.Format(
                "TimedBindingSync: {0}.{1} to {2}.{3}",
                Source.Parent, Source.Name, 
                Sink.Parent, Sink.Name);
			_updateSyncThread.Start();

			SourceToSink();
		}
		
		public int Interval
		{
			get { return _interval; }
			set 
			{
				if (_interval!=value)
				{
					_interval = value;
					RaiseChangedEvent("Interval", EventArgs.Empty);
					_intervalChangedEvent.Set();
				}
			}
		}
		
		private void Updater()
		{
			WaitHandle[] handles = new WaitHandle[] {_disposedEvent, _intervalChangedEvent};
			int signaled = WaitHandle.WaitTimeout;
			// Index 0 is the dispose event, so the loop ends only when Dispose signals it.
			while (signaled!=0)
			{
				// Interval is read again on each pass, so a new value takes effect as soon as the
				// interval event wakes the thread.
				signaled = WaitHandle.WaitAny(handles, Interval, true);
				if (signaled==WaitHandle.WaitTimeout) 
				{
					try
					{
						SourceToSink();
						vtkLog.Info(string.Format("{0}: synchronized", _updateSyncThread.Name));
					}
					catch (Exception e)
					{
						// A failed push is logged and the loop goes on, so one error does not stop
						// later timed pushes.
						vtkLog.Error(string.Format("{0}: {1}", _updateSyncThread.Name, e.Message));
					}
				}
			}
		}

		protected override bool SinkToSource()
		{
			if (_updateMutex!=null && _updateMutex.WaitOne())
			{
				try
				{
					return base.SinkToSource();
				}
				finally
				{
					_updateMutex.ReleaseMutex();
				}
			}
			return false;
		}

        protected override bool SourceToSink()
		{
			if (_updateMutex!=null && _updateMutex.WaitOne())
			{
				try
				{
                    // Waking the thread restarts its wait, so the next timed push comes a full
                    // interval after the most recent push from any caller.
                    _intervalChangedEvent.Set();
					return base.SourceToSink();
				}
				finally
				{
					_updateMutex.ReleaseMutex();
				}
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			_disposedEvent.Set();
			// The thread is aborted if it has not finished within 3000 ms; the handles are closed
			// only after this point.
			if (!_updateSyncThread.Join(3000)) _updateSyncThread.Abort();
			_disposedEvent.Close();
			_intervalChangedEvent.Close();
			_updateMutex.Close();
			
			base.Dispose (disposing);
		}
	}
}
