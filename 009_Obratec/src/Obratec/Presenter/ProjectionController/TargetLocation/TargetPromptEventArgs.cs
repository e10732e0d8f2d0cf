using System;
using System.Windows.Forms;

using Obratec.Coordinates;

namespace Obratec.Presenter.ProjectionController.TargetLocation
{
    /// <summary>
    /// Service class representing <see cref="ManualTargetLocator.TargetPrompt"/> event information.
    /// </summary>
    [Serializable]
    public class TargetPromptEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// True if target could be located.
        /// </summary>
        private bool _located;

        /// <summary>
        /// Instance of <see cref="Coord2D"/>.
        /// </summary>
        private Coord2D _position;

        /// <summary>
        /// Name of target.
        /// </summary>
        private string _targetName;

        /// <summary>
        /// Response.
        /// </summary>
        private DialogResult _response;

        #endregion

        /// <summary>
        /// Initializes a new <see cref="TargetPromptEventArgs"/>.
        /// </summary>
        /// <param name="targetName">Name of target.</param>
        /// <param name="position">Position projected cursor has been dropped at.</param>
        public TargetPromptEventArgs(string targetName, ICoord2D position)
            : this(targetName, position, false)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="TargetPromptEventArgs"/>.
        /// </summary>
        /// <param name="targetName">Name of target.</param>
        /// <param name="position">Position projected cursor has been dropped at.</param>
        /// <param name="located">True if target could be located.</param>
        public TargetPromptEventArgs(string targetName, ICoord2D position, bool located)
            : base()
        {
            // Position is copied, so the caller can change its coordinate afterwards without
            // affecting these arguments.
            _position = new Coord2D(position);
            _targetName = targetName;
            _located = located;
            // The response defaults to Abort, so a prompt that never sets it is treated as
            // aborted.
            _response = DialogResult.Abort;
        }

        /// <summary>
        /// Operator response: <see cref="DialogResult.Yes"/>, <see cref="DialogResult.No"/>, <see cref="DialogResult.Retry"/> or <see cref="DialogResult.Abort"/>.
        /// </summary>
        public DialogResult Response
        {
            get
            {
                return _response;
            }

            // Writable so that prompt handlers can report the operator's choice back to
            // ManualTargetLocator.
            set
            {
                _response = value;
            }
        }

        /// <summary>
        /// Name of target.
        /// </summary>
        public string TargetName
        {
            get
            {
                return _targetName;
            }
        }

        /// <summary>
        /// Position projected cursor has been dropped at.
        /// </summary>
        public ICoord2D Position
        {
            get
            {
                return _position;
            }
        }

        /// <summary>
        /// True if target could be located, false otherwise.
        /// </summary>
        public bool Located
        {
            get
            {
                return _located;
            }
        }

    }
}
