using System;
using System.IO;
using System.Reflection;

namespace melvania.lib.Gen
{
	/// <summary>
	/// The resources embedded in the assembly of a type: ResourceStream(name) opens the one whose
	/// manifest name ends with "." + name (null when there is none).
	/// </summary>
	public class GRes
	{
		private readonly Assembly m_asm;

		private GRes(Assembly asm) { m_asm = asm; }

		public static GRes Inst(Type t) { return new GRes(t.Assembly); }

		public Stream ResourceStream(string name)
		{
			foreach (string n in m_asm.GetManifestResourceNames())
				if (n == name || n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
					return m_asm.GetManifestResourceStream(n);
			return null;
		}
	}

	/// <summary>
	/// Reads the maker's parameter and licence files. Plain content, which starts with the
	/// marker ("&lt;?xml"), passes through. Packed content is not supported here and is refused:
	/// Load and UnPack then give null.
	/// </summary>
	public class Crunch
	{
		public static string Load(string file, string marker)
		{
			string s = File.ReadAllText(file);
			if (s.StartsWith(marker, StringComparison.Ordinal)) return s;
			LogWin.Default.LogEx.WriteLine("Packed content of {0} is not supported", file);
			return null;
		}

		public static string UnPack(byte[] bytes)
		{
			string s;
			using (StreamReader sr = new StreamReader(new MemoryStream(bytes)))
				s = sr.ReadToEnd();
			if (s.StartsWith("<?xml", StringComparison.Ordinal)) return s;
			LogWin.Default.LogEx.WriteLine("Packed content is not supported");
			return null;
		}
	}
}
