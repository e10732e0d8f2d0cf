using System;
namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	/// <summary>
	/// Summary description for SyncDirection.
	/// </summary>
	[Serializable, Flags]
	public enum SyncDirection: ushort
	{
		/// <summary>
		/// Synchronize from model to view
		/// </summary>
		ModelToView=0x0001,
		/// <summary>
		/// Synchronize from view to model
		/// </summary>
		ViewToModel=0x0002,
		/// <summary>
		/// Synchronize both ways
		/// </summary>
		TwoWay = 0x0003
	}
}
