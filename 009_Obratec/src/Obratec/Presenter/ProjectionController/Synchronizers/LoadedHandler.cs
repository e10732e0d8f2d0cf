using System;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	/// <summary>
	/// Raised when a tool station synchronizer has built its display context.
	/// </summary>
	public delegate void LoadedHandler(object sender, EventArgs e);
}
