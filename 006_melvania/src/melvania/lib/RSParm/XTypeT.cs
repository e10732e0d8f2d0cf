namespace melvania.lib.RSParm
{
	/// <summary>
	/// Base of the parameter type descriptions (TypeInt, TypeText, …) in a ParmGroup file.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public abstract class XTypeT {
		public XTypeT() {
		}
	}

	/// <summary>
	/// A sectioned parameter set that carries a version and identity.
	/// </summary>
	public interface IVSParams : ISParams, IVersionParams
	{
	}

	/// <summary>
	/// Versions of the parameter formats this code reads.
	/// </summary>
	public class VersionSupport
	{
		public const int MaxMajor = 1;

		/// <summary>
		/// A version is supported when it reads as major.minor with a major no greater than
		/// MaxMajor.
		/// </summary>
		public static bool CheckVersion( string version )
		{
			if ( version == null || version.Trim() == "" )
				return false;
			System.Version v;
			if ( !System.Version.TryParse( version.Trim(), out v ) )
				return false;
			return v.Major <= MaxMajor;
		}
	}
}
