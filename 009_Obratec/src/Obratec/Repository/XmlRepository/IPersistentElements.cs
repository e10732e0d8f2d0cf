using System.Collections;


namespace Obratec.Repository.XmlRepository
{
	/// <summary>
	/// Implement this interface when an object wants to support being persitent
	/// </summary>
	public interface IPersistentElements
	{
		/// <summary>
		/// List for storing persistent elements
		/// </summary>
		Hashtable PersistentElements{get; set;}

		/// <summary>
		/// List in which order the elements have to be restored
		/// </summary>
		string[] ElementOrder{get;}
	}
}
