using System.IO;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Splits file names for the mesh loaders.
	/// </summary>
	public class FileLocator
	{
		/// <summary>
		/// Splits a full file name into the file's own name and its folder; a name with no folder
		/// gives an empty path.
		/// </summary>
		public static void SeperatePath(string fullName, out string file, out string path)
		{
			file = Path.GetFileName(fullName);
			path = Path.GetDirectoryName(fullName) ?? "";
		}
	}
}
