/*
 * Mutable event data with public old and new values, a property name and a list change type. These
 * default to fresh empty objects, an empty name and Reset.
 */
using System;
using System.ComponentModel;

namespace Obratec.Application.LaserEdge
{
	/// <summary>
	/// Summary description for CustomEventArgs.
	/// </summary>
	public class CustomEventArgs : EventArgs
	{
		public CustomEventArgs()
		{
			NewValue          = new Object();
			OldValue          = new Object();
			PropertyName      = "";
			List_ChangedType  = ListChangedType.Reset;
		}

		public Object NewValue;
		public Object OldValue;
		public string PropertyName;
		public ListChangedType List_ChangedType;
	}
}
