using System;

namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	/// <summary>
	/// Asks the operator about a dropped cursor; the handler sets e.Response.
	/// </summary>
	public delegate void TargetPromptHandler(object sender, TargetPromptEventArgs e);
}
