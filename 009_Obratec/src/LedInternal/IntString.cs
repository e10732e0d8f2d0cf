/*
 * Base for a string field tied to a string control. It copies the control's size, text and
 * visibility and subscribes to its PropertyChanged, while subclasses supply the byte codes and
 * handle the changes. Set sends SetCode and turns a connection error into an exception.
 */
using System;
using System.Collections;
using Obratec.DataBinding;

namespace LedInternal
{
	/// <summary>
	/// Summary description for IntString.
	/// </summary>
	[Serializable]
	public abstract class IntString : BindingSource, IintField
	{
		protected LedConnections.ILedConnection myConnection;
		protected byte  myFileLabel;
		protected byte myColor;
		protected int mySize;
		protected string myText;
		protected bool myVisible;
		
		public IntString(ref LedConnections.ILedConnection connection, LedControls.LedString stringcontrol)
		{
			myVisible = true;
			myConnection = connection;

			mySize = stringcontrol.Size;
			myText = stringcontrol.Text;
			myVisible = stringcontrol.Visible;
		
			stringcontrol.PropertyChanged+=new ChangedEventHandler(stringcontrol_PropertyChanged);
		}

		public abstract void stringcontrol_PropertyChanged(Obratec.DataBinding.IBindingSource sender,
			string path, EventArgs args);

		//Forced Constructor
		public IntString(ref LedConnections.ILedConnection connection, string s)
		{
			// Without a control nothing is subscribed, and the size is taken from the string's
			// length.
			myVisible = true;
			myConnection = connection;
			mySize = s.Length;
			myText = s;
			myVisible = true;
		}

		public void SetConnection(ref LedConnections.ILedConnection connection)
		{
			myConnection = connection;
		}
		#region Bindable Porperties 
		public string Text
		{
			get {return myText;}
			// Setting the text also sets the size to its length, so "ABC" makes the size 3.
			set	{
					myText = value;
					mySize = myText.Length;
				}
		}

		public byte Color
		{
			get {return myColor;}
			set
			{
				myColor = value;
			}
		}

		public int Size
		{
			get {return mySize;}
			set
			{ 
				mySize = value;
				if(mySize < myText.Length)
					myText = myText.Substring(0,mySize);
				else
					myText = myText.PadRight(mySize);
			}
		}

		/// <summary>
		/// Changes only mySize; unlike the Size setter, it leaves the text length as it is.
		/// </summary>
		public virtual void SetSize(int size)
		{
			mySize  = size;
		}

		public bool Visible
		{
			get {return myVisible;}
			set
			{ 
				myVisible = value;
			}
		}
		#endregion

		public byte FileLabel
		{
			get {return myFileLabel;}
		}
		public abstract System.Collections.ArrayList SetCode {get;}
		public abstract System.Collections.ArrayList ReadCode {get;}
		public abstract System.Collections.ArrayList SetMemoryConfigCode {get;}
		public abstract System.Collections.ArrayList CallCode {get;}
		public abstract string DecodeAnswer(ArrayList answer);

		public virtual void Set()
		{
			myConnection.Send(SetCode);
			// An empty Error string means the send succeeded; any other value is raised as an
			// ApplicationException with that message.
			if(myConnection.Error != "")
				throw new ApplicationException(myConnection.Error);
		}
	}
}
