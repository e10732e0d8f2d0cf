namespace Obratec.LaserEdge.CustomPropertyGrid.Interfaces
{
	/// <example>
	/// <c>
	/// <![CDATA[
	/// namespace Sample.Interfaces
	/// {
	///
	/// public class MyClass: IReadOnlyObject 
	/// {
	///     // Use to set attribute on all IReadOnly client objects
	///     [Obratec.LaserEdge.CustomPropertyGrid.Attributes.ReadOnlyObject(true)]
	///     public bool ReadOnlyObject
	///     {
	///         get{return m_readOnly;}
	///         set{m_readOnly=value;}
	///     }
	/// }
	///
	/// }
	/// ]]>
	/// </c>
	/// </example>
	public interface IReadOnlyObject
	{
		/// <summary>
		/// Realize a read only table for a client object
		/// </summary>
		bool ReadOnlyObject{get; set;}
	}

}
