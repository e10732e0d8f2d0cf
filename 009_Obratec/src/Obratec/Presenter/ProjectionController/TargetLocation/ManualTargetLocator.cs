using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using Obratec.Coordinates;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.DataBinding;
using Obratec.CoreLaser.Targets;
using BindingSource = Obratec.DataBinding.BindingSource;

namespace Obratec.Presenter.ProjectionController.TargetLocation
{
    /// <summary>
    /// Locates target features using the projected cursor on a selected laser.
    /// </summary>
    public class ManualTargetLocator : BindingSource, IDisposable
    {
        #region Fields

        /// <summary>
        /// The shim is kept so the same delegate instance can be unsubscribed in Dispose.
        /// </summary>
        private EventHandler _droppedEventShim;
        private Laser _laser;
        private LaserTarget _target;
        private int _promptTimeout;
        private TargetPromptEventArgs _arguments;
        private ProjectTargetOptions _projectTargetOptions;
        private ManualResetEvent _completeEvent;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new <see cref="ManualTargetLocator"/>.
        /// </summary>
        /// <param name="laser"><see cref="Laser"/> whose projected cursor will be controlled.</param>
        /// <param name="target"><see cref="LaserTarget"/> which will be identified by projected cursor and modified.</param>
        public ManualTargetLocator(Laser laser, LaserTarget target)
        {
            _laser = laser;
            _target = target;
            _projectTargetOptions = ProjectTargetOptions.Position;
            // -1 makes Thread.Join and WaitForSelection wait without a time limit until
            // PromptTimeout is set.
            _promptTimeout = -1;
            // The manual reset event starts unsignalled and is set once in RaiseCompleteEvent; it
            // is never reset, so after completion WaitForComplete returns true at once.
            _droppedEventShim = EventHandlerShim.Create(Cursor_Dropped);
            _completeEvent = new ManualResetEvent(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Time in milliseconds before prompt will return an <see cref="DialogResult.Abort"/>.
        /// </summary>
        public int PromptTimeout
        {
            get
            {
                return _promptTimeout;
            }
            set
            {
                if (_promptTimeout != value)
                {
                    _promptTimeout = value;
                    RaiseChangedEvent("PromptTimeout", EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Options for projected target components (position, ID and a combination thereof).
        /// </summary>
        public ProjectTargetOptions ProjectTargetOptions
        {
            get
            {
                return _projectTargetOptions;
            }
            set
            {
                if (_projectTargetOptions != value)
                {
                    _projectTargetOptions = value;
                    RaiseChangedEvent("ProjectTargetOptions", EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when user response is required to continue the locate process.
        /// </summary>
        public event TargetPromptHandler TargetPrompt;

        /// <summary>
        /// Waits for a maximum of <paramref name="timeout"/> milliseconds for target to complete.
        /// </summary>
        /// <param name="timeout">Maximum wait period, in milliseconds.</param>
        /// <returns>True if target completed within <paramref name="timeout"/>.</returns>
        public bool WaitForComplete(int timeout)
        {
            // Returns false if the timeout elapses before RaiseCompleteEvent has run; -1 waits
            // indefinitely.
            return _completeEvent.WaitOne(timeout, true);
        }

        /// <summary>
        /// Fires when locate operation is complete.
        /// </summary>
        public event EventHandler Complete;

        #endregion

        #region Methods

        /// <summary>
        /// Starts the manual locate operation.
        /// </summary>
        public void Start()
        {
            // The drop handler is attached before the cursor is shown so that no drop can be
            // missed.
            this._laser.ProjectedCursor.Dropped += _droppedEventShim;
            // The cursor starts at the target's current galvo location, and the operator moves it
            // from there.
            this._laser.ProjectedCursor.Location = new Coord2D(_target.GalvoLocation);
            this._laser.ProjectedCursor.Displaying = true;
        }

        /// <summary>
        /// Invokes <see cref="TargetPrompt"/> event, signals a "prompt" cycle starts,
        /// sets a timeout to capture operator's response.
        /// </summary>
        /// <param name="arguments">Prompt arguments.</param>
        protected void PromptForResponse(TargetPromptEventArgs arguments)
        {
            // Name shows the target text and Position shows the icon; the two flags can be
            // combined.
            _target.Icon.ShowText = (this.ProjectTargetOptions & ProjectTargetOptions.Name) == ProjectTargetOptions.Name;
            _target.Icon.ShowIconWithText = (this.ProjectTargetOptions & ProjectTargetOptions.Position) == ProjectTargetOptions.Position;
            // The location is shown only when locating succeeded and at least one projection
            // option is set.
            _target.DisplayLocation = ((this.ProjectTargetOptions != ProjectTargetOptions.None) && (arguments.Located));
            if (TargetPrompt != null)
            {
                // The arguments are stored in a field because the prompt thread reads and writes
                // them through RunPrompt.
                _arguments = arguments;

                // Use a thread for prompt, so that SDK could terminate operation in case of timeout
                Thread promptThread = new Thread(RunPrompt);
                promptThread.Start();
                // On timeout the handler thread is aborted, and whatever it set is overridden with
                // Abort.
                if (!promptThread.Join(this.PromptTimeout))
                {
                    promptThread.Abort();
                    _arguments.Response = DialogResult.Abort;
                }
                // Reads back _arguments, which holds the same object that was passed in.
                arguments = _arguments;
            }
            else
            {
                // With no TargetPrompt subscriber, the operator answers through a menu projected
                // by the laser.
                IObject2D objectToRemove = null;
                if (!arguments.Located)
                {
                    // Cannot offer "Yes" if locate failed.
                    objectToRemove = _laser.ProjectedMenu["Yes"];
                    _laser.ProjectedMenu.Remove(objectToRemove);
                }
                // The menu is drawn offset by (100, 100) from the drop position so that it does
                // not cover the target.
                _laser.ProjectedMenu.Origin = new Coord2D(100, 100) + arguments.Position;
                _laser.ProjectedMenu.Displaying = true;
                // A timeout or any unknown selection is treated as Abort.
                switch (_laser.ProjectedMenu.WaitForSelection(this.PromptTimeout))
                {
                    case "Yes":
                        arguments.Response = DialogResult.Yes;
                        break;
                    case "No":
                        arguments.Response = DialogResult.No;
                        break;
                    case "Retry":
                        arguments.Response = DialogResult.Retry;
                        break;
                    default:
                        arguments.Response = DialogResult.Abort;
                        break;
                }
                _laser.ProjectedMenu.Displaying = false;
                if (!arguments.Located)
                {
                    // The "Yes" item is put back at index 0, the position this code assumes it
                    // held before it was removed.
                    _laser.ProjectedMenu.Insert(0, objectToRemove);
                }
            }
            // The target location is hidden again whichever prompt path was used.
            _target.DisplayLocation = false;
        }


        /// <summary>
        /// Handles drops on <see cref="_laser"/>.ProjectedCursor passed from _laser instance.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Cursor_Dropped(object sender, EventArgs e)
        {
            // The cursor is hidden while the locate and prompt run; it is shown again only on
            // Retry.
            _laser.ProjectedCursor.Displaying = false;
            bool success;
            Coord2D cursorLocation;
            try
            {
                // The galvo location is updated before Locate, so after a failed Locate it still
                // holds the drop position.
                _target.GalvoLocation = new Coord2D(_laser.ProjectedCursor.Location);
                _target.Locate();
                success = true;
                cursorLocation = new Coord2D(_target.GalvoLocation);
            }
            catch
            {
                success = false;
                cursorLocation = new Coord2D(_laser.ProjectedCursor.Location);
            }

            // Conduct prompt
            TargetPromptEventArgs args = new TargetPromptEventArgs(_target.ToolTarget.Name, cursorLocation, success);
            PromptForResponse(args);

            // Retry
            bool retry = false;
            switch (args.Response)
            {
                case DialogResult.Retry:
                    retry = true;
                    break;
                case DialogResult.Yes:
                    break;
                // No and Abort both mark the target as skipped and end the operation.
                default:
                    _target.State = TargetState.Skipped;
                    break;
            }

            // On Retry the Dropped handler stays attached, so the next drop runs this method
            // again.
            if (retry)
            {
                // Start waiting for another drop
                _laser.ProjectedCursor.Displaying = true;
            }
            else
            {
                RaiseCompleteEvent();
            }
        }

        /// <summary>
        /// Fires <see cref="Complete"/> event.
        /// </summary>
        protected void RaiseCompleteEvent()
        {
            // The event is set before handlers run, so WaitForComplete callers are released even
            // if a Complete handler throws.
            _completeEvent.Set();
            if (Complete != null)
            {
                Complete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Invokes <see cref="TargetPrompt"/> event.
        /// </summary>
        private void RunPrompt()
        {
            if (TargetPrompt != null)
            {
                TargetPrompt(this, _arguments);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object-specific references.
        /// </summary>
        /// <param name="disposing">Indicates whether to dispose () resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Runs for both explicit disposal and finalization; a second Dispose call closes the
            // wait handle again.
            _completeEvent.Close();
            _laser.ProjectedCursor.Dropped -= _droppedEventShim;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ManualTargetLocator()
        {
            Dispose(false);
        }

        #endregion
    }
}
