using System;
using System.Windows.Forms;
using System.Collections;

using LedConnections;

namespace LedInternal
{
	public enum LedFileType{None, Text, String, Picture}	
	
	/// <summary>
	/// Summary description for Text.
	/// </summary>
	public interface IintField
	{
		/// <summary>
		/// Label byte identifying this file on the sign.
		/// </summary>
		byte FileLabel{get;}
		int Size{ get; set;}

		/// <summary>
		/// Show file on the screen sign, if run is enabled
		/// </summary>
		bool Visible{ get; set; }


		/// <summary>
		/// Sets the size explicitly, alongside the Size property.
		/// </summary>
		void SetSize(int size);
		/// <summary>
		/// Returns a codeset used when setting text
		/// </summary>
		ArrayList SetCode{ get;  }

		/// <summary>
		/// Returns a codeset used when reading the text
		/// </summary>
		ArrayList ReadCode { get;  }

		/// <summary>
		/// Decodes the answer string received from the Led control
		/// </summary>
		string DecodeAnswer(ArrayList answer);

		/// <summary>
		/// Returns a codeset used when setting the memory configuration
		/// </summary>
		ArrayList SetMemoryConfigCode{ get;  }

		/// <summary>
		/// Returns a codeset used when calling (displaying) the text
		/// </summary>
		ArrayList CallCode{ get; }

		void Set();
		/// <summary>
		/// Passed by ref, so the field may replace the caller's connection variable.
		/// </summary>
		void SetConnection(ref ILedConnection connection);
	}


}
