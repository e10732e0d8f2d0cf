using System.Collections;
using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.ProjectedData
{
	/// <summary>
	/// Collection of projected data
	/// </summary>
	public interface IProjectedData : ICollection, IList, IDisplayList3D, IBindingList
	{
		/// <summary>
		/// The unit in which the other values are expressed
		/// </summary>
		Units Units{get;}		
	}
}
