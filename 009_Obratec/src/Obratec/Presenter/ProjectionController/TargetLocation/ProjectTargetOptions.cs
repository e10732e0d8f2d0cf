using System;

namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	/// <summary>
	/// Determines the options to use when projecting a target
	/// </summary>
	[Serializable, Flags]
	public enum ProjectTargetOptions: ushort
	{
		/// <summary>
		/// Show no additional information than the physical point
		/// </summary>
		None=0x0000,

		/// <summary>
		/// Show position
		/// </summary>
		Position=0x0001,

		/// <summary>
		/// Show name
		/// </summary>
		Name=0x0002
	}
}
