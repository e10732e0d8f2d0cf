namespace Obratec.Application.LaserEdge
{
	/// <summary>
	/// Kind of change made to a list
	/// </summary>
	public enum ListChangedType
	{
		/// <summary>
		/// An item has been added
		/// </summary>
		ItemAdded,
		/// <summary>
		/// An item has been deleted
		/// </summary>
		ItemDeleted,
		/// <summary>
		/// The list has been reset
		/// </summary>
		Reset
	}
}
