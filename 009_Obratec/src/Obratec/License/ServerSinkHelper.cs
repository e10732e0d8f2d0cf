using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace Obratec.Common
{
	/// <summary>
	/// Helpers for message sinks that run in the server context of a context-bound object.
	/// </summary>
	public class ServerSinkHelper
	{
		/// <summary>
		/// Returns the object a call message is addressed to, or null when the message does not
		/// name it. The runtime's message carries the identity of its target, and the identity
		/// holds the server object.
		/// </summary>
		public static object GetTargetObject(IMessageSink sink, IMessage msg)
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (PropertyInfo property in msg.GetType().GetProperties(flags))
			{
				if (property.Name.EndsWith("TargetIdentity"))
				{
					object identity = property.GetValue(msg, null);
					for (Type type = (identity == null ? null : identity.GetType()); type != null; type = type.BaseType)
					{
						foreach (FieldInfo field in type.GetFields(flags | BindingFlags.DeclaredOnly))
						{
							if (field.FieldType == typeof(MarshalByRefObject) && field.GetValue(identity) != null)
							{
								return field.GetValue(identity);
							}
						}
					}
				}
			}
			return null;
		}
	}
}
