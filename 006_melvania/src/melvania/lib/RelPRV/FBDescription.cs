/*
 * Wraps a functional block record of any type. Role and Enabled are looked up by name with
 * reflection, so the record only needs those members. FBCBUSDataStreamDescription adds PacketId
 * from a data stream record.
 */
using melvania.lib.Gen;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;




namespace melvania.lib.RelPRV
{
internal class FBDescription : IFBDescription
{
	protected object m_pars;


	internal FBDescription(object pars) 
	{  
		m_pars = pars;
	}


    public virtual string Role       { get  { object o = ModuleDescription.GetFieldOrProperty(m_pars, "Role");    return o.ToString();    } }


    public virtual bool Enabled       { get  { object o = ModuleDescription.GetFieldOrProperty(m_pars, "Enabled");    return (bool)o;    } }

}



internal class FBCBUSDataStreamDescription : FBDescription, IFBCBUSDataStreamDescription
{
	/// <summary>
	/// Throws InvalidCastException if the wrapped record is not an FBCBUSDataStreamType.
	/// </summary>
	private FBCBUSDataStreamType DSD { get { return (FBCBUSDataStreamType) this.m_pars; } } 

	internal FBCBUSDataStreamDescription(object pars) : base(pars) { }

	public virtual string  PacketId { get  { return DSD.PacketId.ToString(); } }
}

}  // namespace bs.lib.RelPRV
