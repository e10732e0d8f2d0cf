using System;

namespace Ralronix.Common.Communication
{
    /// <summary>
    /// Lets a remote object raise events into a client: the server holds the shim, which
    /// is marshalled by reference, rather than the client's own delegate.
    /// </summary>
    public class EventShim<T> : MarshalByRefObject where T : EventArgs
    {
        private EventHandler<T> _target;
        private bool _ignoreErrors;

        private EventShim( EventHandler<T> target, bool ignoreErrors )
        {
            _target = target;
            _ignoreErrors = ignoreErrors;
        }

        /// <summary>
        /// Wraps a handler in a shim
        /// </summary>
        /// <param name="target">The client's handler</param>
        /// <param name="ignoreErrors">If true, an exception thrown by the handler does not go back to the raiser</param>
        public static EventHandler<T> Create( EventHandler<T> target, bool ignoreErrors )
        {
            return new EventShim<T>( target, ignoreErrors ).OnEvent;
        }

        /// <summary>
        /// Calls each handler of an event in turn
        /// </summary>
        /// <param name="removeFailed">If true, a handler that throws is removed from the event and the others are still called</param>
        public static void RaiseEvent( ref EventHandler<T> handler, object sender, T e, bool removeFailed )
        {
            EventHandler<T> handlers = handler;
            if ( handlers == null )
                return;
            foreach ( EventHandler<T> target in handlers.GetInvocationList() )
            {
                try
                {
                    target( sender, e );
                }
                catch ( Exception )
                {
                    if ( !removeFailed )
                        throw;
                    handler -= target;
                }
            }
        }

        public void OnEvent( object sender, T e )
        {
            try
            {
                _target( sender, e );
            }
            catch ( Exception )
            {
                if ( !_ignoreErrors )
                    throw;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
