using System;

namespace melvania.lib.Streaming {
    /// <summary>
    /// Put on a filter class once per pin; BaseFilter's constructor asks each one for the pin it
    /// declares.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public abstract class DeclarePinAttr : Attribute
    {
		protected string m_Name;
		public string Name { get { return m_Name; } }
		public DeclarePinAttr(string name)
		{
		    m_Name = name;
		}
		public abstract IPin Instance(IFilter filter);
    }

    /// <summary>
    /// An input pin of the given pin type, built as type(filter, name, pool).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class DeclareInPinAttribute : DeclarePinAttr
    {
		Type m_Type;
		int m_Pool;
		public Type Type { get { return m_Type; } }
		public int Pool { get { return m_Pool; } }
		public DeclareInPinAttribute(string name, Type type, int pool) : base(name)
		{
		    m_Type = type;
		    m_Pool = pool;
		}
		public override IPin Instance(IFilter filter)
		{
		    return (IPin)Activator.CreateInstance(m_Type, new object[] { filter, m_Name, m_Pool });
		}
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class DeclareBaseOutPinAttribute : DeclarePinAttr
    {
		public DeclareBaseOutPinAttribute(string name) : base(name)
		{
		}
		public override IPin Instance(IFilter filter)
		{
		    return new BaseOutputPin(filter, m_Name);
		}
    }

    /// <summary>
    /// Declares a queued input named Name that is tied to the output pin named Link of the same
    /// filter (see BaseStreamFilter.OnAfterCreatePin).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class DeclarePinLink : Attribute
    {
		string m_Name;
		string m_Link;
		public string Name { get { return m_Name; } }
		public string Link { get { return m_Link; } }
		public DeclarePinLink(string name, string link)
		{
		    m_Name = name;
		    m_Link = link;
		}
    }
}
