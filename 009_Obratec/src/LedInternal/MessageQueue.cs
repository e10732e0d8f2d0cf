using System;
using System.Collections;
using System.Threading;

namespace LedInternal
{
	/// <summary>
	/// Summary description for MessageQueue.
	/// </summary>
	public class MessageQueue : IDisposable 
	{
		protected ArrayList _messages;
		protected Thread _executionThread;
		protected ExecutionMethod _exeFunction;
		protected ManualResetEvent _execEvent;

		protected bool _executing;
		protected bool _stopped = false;

		/// <summary>
		/// The worker is a background thread, so it does not keep the process alive. It starts
		/// before the constructor returns.
		/// </summary>
		public MessageQueue(ExecutionMethod execMethod)
		{
			_execEvent = new ManualResetEvent(false);
			_executing = true;
			_messages = ArrayList.Synchronized(new ArrayList());

		    _exeFunction = execMethod;
			_executionThread = new Thread(new ThreadStart(this.Execute));
			_executionThread.Name = "Led commands execution thread";
			_executionThread.IsBackground = true;
			_executionThread.Start();
			System.Threading.Thread.Sleep(3);
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~MessageQueue()
		{
			Dispose(false);
		}

		/// <summary>
		/// Abort raises ThreadAbortException in the worker, which is caught there to end the loop.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				_executionThread.Abort();
			}
		}

		public bool Stopped
		{
			get { return this._stopped; }
			set { this._stopped = value; }
		}

		/// <summary>
		/// While stopped, the loop spins without waiting. When the list is empty it blocks until
		/// Add or AddFirst signals. Otherwise it runs the first command under the lock.
		/// </summary>
		protected void Execute()
		{
			//The catch is here to keep the thread from crashing when the application shuts down
			try{
			while(_executing)
			{
				try{
				if(_stopped){} // do nothing
				else if(this.Count == 0)
				{
					// The event is reset only while the list is seen empty under the lock that adders
					// set it under, so a command added after the check still wakes the thread.
					lock(_messages) if(_messages.Count == 0) _execEvent.Reset();
					_execEvent.WaitOne();
				}
				else
					lock(this._messages)
				{
					LedCommand q = (LedCommand) _messages[0];
					_exeFunction(q);
					// The command stays in the list while it runs and is removed only afterwards.
					_messages.RemoveAt(0);
					// After "Released" runs, every remaining command is discarded.
					if(q.Command == "Released")
						_messages.Clear();
				}
				}
				catch(ThreadAbortException)
				{
					_executing = false;
					Thread.ResetAbort();
				}
			}}
			catch(ThreadAbortException)
			{
				_executing = false;
				Thread.ResetAbort();
			}
		}

		public void Add(LedCommand command)
		{
			lock(_messages)
			{
				_messages.Add(command);
				_execEvent.Set();
			}
		}

		public void AddFirst(LedCommand command)
		{
			lock(_messages)
			{
				_messages.Insert(0,command);
				_execEvent.Set();
			}
		}

		public int Count
		{
			get	
			{
				int q;
				lock(_messages)
				{
					q = _messages.Count;
				}
				return q;
			}
		}

		protected void RemoveFirst()
		{
			lock(_messages)
			{
				_messages.RemoveAt(0);
			}
		}
		public void Clear()
		{
			lock(this._messages)
			{
				this._messages.Clear();
			}
		}
	}
}
