using System;
using System.Collections;

namespace Obratec.DataBinding
{
	/// <summary>
	/// One step of a property path: "B[3]" gives Name "B" and Parameter "3"; without brackets the
	/// Parameter is empty.
	/// </summary>
	public class PathEntry
	{
		private string _name;
		private string _parameter;

		public PathEntry(string name, string parameter)
		{
			_name = name;
			_parameter = parameter;
		}

		public string Name
		{
			get { return _name; }
		}

		public string Parameter
		{
			get { return _parameter; }
		}

		/// <summary>
		/// Splits "A.B[3].C" at the dots that are outside brackets.
		/// </summary>
		public static PathEntry[] SplitPath(string path)
		{
			ArrayList entries = new ArrayList();
			int depth = 0, start = 0;
			for (int i = 0; i <= path.Length; i++)
			{
				if (i < path.Length && path[i] == '[') depth++;
				if (i < path.Length && path[i] == ']') depth--;
				if (i == path.Length || (path[i] == '.' && depth == 0))
				{
					string part = path.Substring(start, i - start);
					int open = part.IndexOf('[');
					if (open >= 0)
						entries.Add(new PathEntry(part.Substring(0, open), part.Substring(open + 1, part.LastIndexOf(']') - open - 1).Trim('"')));
					else
						entries.Add(new PathEntry(part, ""));
					start = i + 1;
				}
			}
			return (PathEntry[])entries.ToArray(typeof(PathEntry));
		}
	}
}
