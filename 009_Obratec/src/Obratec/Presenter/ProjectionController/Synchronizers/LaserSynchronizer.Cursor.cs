using System;

using Obratec.CoreLaser.Projection.Projection2D.Controls;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public partial class LaserSynchronizer
	{
		/// <summary>
		/// Replaces the control cursor and its synchronizer to follow the model laser's projected
		/// cursor; none is kept while the model has no cursor.
		/// </summary>
		private void SetCursor()
		{
			if (_cursorSync != null)
			{
				_cursorSync.Dispose();
				_cursorSync = null;
			}
			if (_controlCursor is IDisposable)
			{
				((IDisposable)_controlCursor).Dispose();
			}
			_controlCursor = null;

			if (ModelLaser.ProjectedCursor != null)
			{
				_controlCursor = ControlLaser.GetProjectedCursor();
				_cursorSync = new CursorSynchronizer(ModelLaser.ProjectedCursor, _controlCursor);
			}
		}
	}
}
