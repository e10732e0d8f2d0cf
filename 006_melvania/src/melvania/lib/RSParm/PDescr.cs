using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// The registered description of one parameter (from a ParmGroup file): its type, default
	/// and text. Params uses it to turn stored text into typed values and back.
	/// </summary>
	public class PDescr
	{
		static Hashtable s_descr = new Hashtable();
		XParmT m_parm;

		public PDescr( XParmT parm )
		{
			m_parm = parm;
		}

		public string Name { get { return m_parm.name; } }
		public string Description { get { return m_parm.Description; } }
		public string Units { get { return m_parm.Units; } }
		public XTypeT Type { get { return m_parm.Item; } }

		public static PDescr Get( string name )
		{
			return name == null ? null : (PDescr)s_descr[ name ];
		}

		public static void Register( XParmGroupT grp )
		{
			if ( grp.Parm == null )
				return;
			foreach ( XParmT p in grp.Parm )
				s_descr[ p.name ] = new PDescr( p );
		}

		/// <summary>
		/// Registers every parameter of a ParmGroup file embedded in asm under a name ending with
		/// resName.
		/// </summary>
		public static void RegisterFromResource( Assembly asm, string resName )
		{
			foreach ( string n in asm.GetManifestResourceNames() )
			{
				if ( n == resName || n.EndsWith( "." + resName ) )
				{
					using ( Stream st = asm.GetManifestResourceStream( n ) )
					{
						XmlSerializer xs = new XmlSerializer( typeof( XParmGroupT ) );
						Register( (XParmGroupT)xs.Deserialize( st ) );
					}
					return;
				}
			}
			throw new ApplicationException( "No resource " + resName );
		}

		/// <summary>
		/// Text as stored in a file to the value of this parameter's type.
		/// </summary>
		public object FromString( string str )
		{
			return FromString( Type, str );
		}

		static object FromString( XTypeT t, string str )
		{
			if ( str == null )
				return null;
			if ( t is XTypeBoolT )
				return Boolean.Parse( str.Trim() );
			if ( t is XTypeIntT )
				return Int32.Parse( str.Trim(), CultureInfo.InvariantCulture );
			if ( t is XTypeDoubleT )
				return Double.Parse( str.Trim(), CultureInfo.InvariantCulture );
			if ( t is XTypeIntEnumT )
			{
				int n;
				if ( Int32.TryParse( str.Trim(), out n ) )
					return n;
				foreach ( XTypeIntEnumTEnumValue ev in ((XTypeIntEnumT)t).EnumValue )
					if ( ev.Value == str.Trim() )
						return ev.number;
				throw new FormatException( "Unknown value " + str );
			}
			if ( t is XTypeVectorT )
			{
				XTypeVectorT vt = (XTypeVectorT)t;
				string[] parts = str.Split( new string[] { vt.separator }, StringSplitOptions.RemoveEmptyEntries );
				object[] vals = new object[ parts.Length ];
				for ( int i = 0; i < parts.Length; i++ )
					vals[ i ] = FromString( vt.Item, parts[ i ] );
				Type et = vals.Length > 0 && vals[ 0 ] != null ? vals[ 0 ].GetType() : typeof( string );
				Array arr = Array.CreateInstance( et, vals.Length );
				Array.Copy( vals, arr, vals.Length );
				return arr;
			}
			return str;
		}

		public string Separator
		{
			get
			{
				XTypeVectorT vt = Type as XTypeVectorT;
				return vt == null ? "," : vt.separator;
			}
		}
	}
}
