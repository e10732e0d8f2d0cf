/*
 * Media sample that stores named members in a hashtable. It may have an allocator owner, which
 * receives the sample on Dispose and supplies the buffer for Clone.
 */
using System;
using System.Collections;

namespace melvania.lib.Streaming {
public class CMediaSample : ICloneable
{
	public bool IsInUse;
	protected IMemoryAllocator m_Owner;
	protected Hashtable m_Members = new Hashtable();

    /// <summary>
    /// True only when some DeclareSampleMember attribute on the runtime type, inherited ones
    /// included, has exactly this name.
    /// </summary>
    bool CheckParamName(string name) 
    {
		Type tp = this.GetType();
		foreach(Attribute a in tp.GetCustomAttributes(true))
		{
		    DeclareSampleMember dm = a as DeclareSampleMember;
		    if(dm != null && dm.Name == name)
			return true;
		}
		return false;
	}
	/// <summary>
	/// Null always passes; otherwise the value's type must equal some declared member type exactly,
	/// so a derived type does not match.
	/// </summary>
	bool CheckParamType(object obj)
	{
	    if(obj == null)
		return true;
	    Type tp = this.GetType();
	    foreach(Attribute a in tp.GetCustomAttributes(true))
	    {
		DeclareSampleMember dm = a as DeclareSampleMember;
		if(dm!= null) {
		    if(dm.Type == obj.GetType())
			return true;
		}
	    }
	    return false;
	}
	public IMemoryAllocator Owner { set { m_Owner = value; } }
	protected object this[string name] { get { return m_Members[name]; } 
	    set { m_Members[name] = value; }
	}
	/// <summary>
	/// With an owner, release is left to the allocator's NotifyFree; without one, the in-use flag
	/// is cleared here.
	/// </summary>
	public virtual void Dispose()
	{
	    if(m_Owner != null)
	    {
		m_Owner.NotifyFree(this);
	    } else {
		m_Owner = null;
		IsInUse = false;
	    }
	}
	public virtual void Destroy()
	{
	    m_Owner = null;
	}
	public object Clone()
	{
	    // Clone needs an owner to supply the new buffer; member values are assigned to it, not
	    // deep-copied.
	    CMediaSample smp = m_Owner.GetBuffer();
		foreach(DictionaryEntry d in m_Members)
		{
		    smp[(string)d.Key] = d.Value;
		}
		return smp;
	}
}
}
