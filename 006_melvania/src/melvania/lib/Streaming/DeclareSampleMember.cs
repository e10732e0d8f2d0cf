/*
 * Repeatable, inherited class attribute naming one typed member that CMediaSample checks names and
 * value types against.
 */
using System;

namespace melvania.lib.Streaming {
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple= true)]
    public class DeclareSampleMember : Attribute
    {
		Type m_Type;
		string m_Name;
		public Type Type { get { return m_Type; } }
		public string Name { get { return m_Name; } }
		public DeclareSampleMember(string name, Type type)
		{
		    m_Name = name;
		    m_Type = type;
		}
    }
}
