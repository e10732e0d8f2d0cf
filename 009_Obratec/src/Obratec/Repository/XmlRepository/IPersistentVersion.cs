using System;

namespace Obratec.Repository.XmlRepository
{
	/// <summary>
	/// Implement this interface when you want to support persistent versions
	/// </summary>
	public interface IPersistentVersion
	{
		/// <summary>
		/// Version number of the object
		/// </summary>
		int Version{get; set;}
	}
}
