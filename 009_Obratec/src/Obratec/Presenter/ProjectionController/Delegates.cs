using System;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	/// <summary>
	/// Raised when a tool station synchronizer has built its display context.
	/// </summary>
	public delegate void LoadedHandler(object sender, EventArgs e);
}

namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	/// <summary>
	/// Asks the operator about a dropped cursor; the handler sets e.Response.
	/// </summary>
	public delegate void TargetPromptHandler(object sender, TargetPromptEventArgs e);
}
