/*
 * Base for a blank field whose text is mySize spaces. Subclasses supply the byte codes, and Set
 * sends SetCode over the connection given at construction or by SetConnection.
 */
using System.Collections;

namespace LedInternal
{
	/// <summary>
	/// Summary description for IntBlank.
	/// </summary>
	public abstract class IntBlank : IintField
	{
		protected string myText;
		protected int mySize;
		protected bool myVisible;
		protected byte myFileLabel;
		protected LedConnections.ILedConnection myConnection;

		public IntBlank(ref LedConnections.ILedConnection connection, int size)
		{
			myText = "";
			myVisible = true;
			myConnection = connection;
			mySize = size;
			myText = myText.PadRight(size);
		}	


		public void SetConnection(ref LedConnections.ILedConnection connection)
		{
			myConnection = connection;
		}

		public byte FileLabel
		{
			get {return myFileLabel;}
		}

		public abstract ArrayList SetCode {get;}
		public abstract ArrayList ReadCode {get;}
		public abstract ArrayList SetMemoryConfigCode {get;}
		public abstract ArrayList CallCode {get;}
		public abstract string DecodeAnswer(ArrayList answer);

		public virtual void Set()
		{
			myConnection.Send(SetCode);
		}

		public void SetSize(int size)
		{
			mySize = size;
		}

		#region Bindable Porperties 
		/// <summary>
		/// Setting Size replaces the text with that many spaces, so 4 gives four spaces. SetSize
		/// changes only mySize and leaves the text as it was.
		/// </summary>
		public int Size
		{
			get {return mySize;}
			set {
					mySize = value;
					string blanks = "";
					myText = blanks.PadRight(mySize);
				}
		}

		public bool Visible
		{
			get {return myVisible;}
			set {
					myVisible = value;
				}
		}
		
		#endregion

	}
}
