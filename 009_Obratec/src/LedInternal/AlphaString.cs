/*
 * Turns one bound string control into byte lists for myProtocol. SetCode writes the text, ReadCode
 * asks for it back and DecodeAnswer pulls it out of the reply. SetMemoryConfigCode describes the
 * field's memory file, and CallCode shows the field in its color. Every list is built from
 * protocol codes plus the field's label, and the text is cut or padded to mySize before it is
 * sized in memory.
 */
using System;
using System.Collections;
using System.Text;

namespace LedInternal
{
	/// <summary>
	/// Summary description for AlphaString.
	/// </summary>
	public partial class AlphaString : IntString
	{
		private AlphaProtocol myProtocol;

		/// <summary>
		/// Only the four listed paths are forwarded, as IntEventArgs carrying the new value; other
		/// paths are ignored. The field's own text, size and visibility are not updated here. A
		/// Color value is converted through myProtocol.Code before it is raised.
		/// </summary>
		public override void stringcontrol_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string path, EventArgs args)
		{
			switch(path)
			{
				case "Size":
					this.RaiseChangedEvent("Size", new IntEventArgs((int) sender[path], this));
					break;
				case "Text":
					this.RaiseChangedEvent("Text", new IntEventArgs((string) sender[path], this));
					break;
				case "Color":
					this.RaiseChangedEvent("Color", new IntEventArgs(myProtocol.Code((Enum) sender[path]), this));
					break;
				case "Visible":
					this.RaiseChangedEvent("Visible", new IntEventArgs((bool) sender[path], this));
					break;
			}
		}

		/// <summary>
		/// Keeps the text exactly mySize characters long. For example, size 5 turns "HELLO WORLD"
		/// into "HELLO" and pads "HI" with three spaces.
		/// </summary>
		public override void SetSize(int size)
		{
			mySize = size;
			if(mySize < myText.Length)
				myText = myText.Substring(0,mySize);
			else
				myText = myText.PadRight(mySize);
		}

		public override ArrayList SetCode
		{
			get
			{
				// Hidden fields yield an empty list, so nothing is written for them.
				if(!myVisible)
					return new ArrayList();

				ArrayList b = myProtocol.Header;
				b.Add(myProtocol.Code("STX"));
				b.Add(myProtocol.Code("WriteString"));
				b.Add(myFileLabel);

				ASCIIEncoding encoder = new ASCIIEncoding(); 
				byte[] txtbytes = encoder.GetBytes(myText);

				for(int i = 0; i <= txtbytes.GetUpperBound(0); i++)
					b.Add(txtbytes[i]);
			
				b.Add(myProtocol.End());
				return b;
			}
		}

		public override ArrayList ReadCode
		{
			get
			{
				if(!myVisible)
					return new ArrayList();

				ArrayList b = myProtocol.Header;
				b.Add(myProtocol.Code("ReadString"));
				b.Add(myFileLabel);
				b.Add(myProtocol.End());
				return b;
			}
		}

	
		public override ArrayList SetMemoryConfigCode
		{
			get
			{
				ArrayList b = new ArrayList();
				
				b.Add(myFileLabel);
				b.Add(myProtocol.Code("StringFile"));

				b.Add(myProtocol.Code("Locked"));
				if(mySize < myText.Length)
					myText = myText.Substring(0,mySize);
				else
					myText = myText.PadRight(mySize);

				// The length is sent as four hex digits of the text size plus three. For example,
				// size 20 gives 23, which becomes "17" and then "0017".
				int size = mySize + 3;
				string s = size.ToString("X");
				s = s.PadLeft(4,'0');
				ASCIIEncoding encoder = new ASCIIEncoding();
				byte[] txtbytes = encoder.GetBytes(s);
				for(int i = 0; i <= txtbytes.GetUpperBound(0); i++)
					b.Add(txtbytes[i]);
				b.Add((byte) 'F');
				b.Add((byte) 'F');

				//Add two to include a color code.
				b.Add((byte) '0'); 
				b.Add((byte) '0'); 

				return b;
			}
		}

		public override ArrayList CallCode
		{
			get
			{
				ArrayList b = new ArrayList();
				if(!myVisible)
					return b;

				b.Add(myProtocol.Code("SetColor"));
				b.Add(myColor);
				b.Add(myProtocol.Code("CallString")); 
				b.Add(myFileLabel);
				return b;
			}
		}

		public override string DecodeAnswer(ArrayList answer)
		{
			// The text starts three entries after STX, so STX at 5 and ETX at 12 copy entries 8 to
			// 11. If STX is absent, IndexOf gives -1 and startpos becomes 2. The copied entries
			// must be boxed bytes to fit the byte array.
			int startpos = answer.IndexOf(myProtocol.Code("STX"));
			startpos += 3;
			int endpos = answer.IndexOf(myProtocol.Code("ETX"));
			if(endpos < startpos)
				return string.Empty;
			byte[] strbytes = new byte[endpos - startpos];
			answer.CopyTo(startpos,strbytes,0,(endpos - startpos));
			ASCIIEncoding encoder = new ASCIIEncoding(); 
			return encoder.GetString(strbytes);
		}


	}
}
