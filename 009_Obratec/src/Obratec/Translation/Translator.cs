using System;

namespace Obratec.Translation
{
	/// <summary>
	/// Translates display texts into the user's language. No translation tables ship with the
	/// program, so every text stays as it is.
	/// </summary>
	public class Translator
	{
		private static Translator _instance = new Translator();

		private Translator()
		{
		}

		public static Translator Instance
		{
			get { return _instance; }
		}

		public string Translate(string text)
		{
			return text;
		}
	}
}
