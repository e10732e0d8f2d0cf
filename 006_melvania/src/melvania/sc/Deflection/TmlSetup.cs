using System;
using melvania.lib.HWEnv;
using melvania.lib.Gen;

namespace melvania.sc.Deflection
{
	/// <summary>
	/// Параметр конфигурации драйвера TML
	/// </summary>
	public class TmlSetup
	{
		/// <summary>
		/// адрес параметра
		/// </summary>
		public TmlParam par;
		/// <summary>
		/// значение
		/// </summary>
		public int val;		
		/// <summary>
		/// Создание
		/// </summary>
		/// <param name="p">Параметр</param>
		/// <param name="v">Значение</param>
		public TmlSetup(TmlParam p, int v)
		{
			par = p;
			val = v;
		}

		private static string[] names;

		static TmlSetup()
		{
			names = Enum.GetNames(typeof(TmlParam));
		}

		/// <summary>
		/// The name must match an enum name exactly, including case. With noerr set, an unknown
		/// name returns the zero value of TmlParam, which cannot be told apart from a real
		/// parameter that has that value.
		/// </summary>
		public static TmlParam ParamByName(string nm, bool noerr)
		{
			foreach (string p in names)
			{
				if (nm == p) { return (TmlParam)Enum.Parse(typeof(TmlParam), nm); }
			}
			if (noerr) { return (TmlParam)0;  }
			throw new ArgumentException("Invalid Tml parameter name: " + nm);
		}

		/// <summary>
		/// This overload never throws on an unknown name; the string indexer of TmlSupport passes
		/// false so that it does throw.
		/// </summary>
		public static TmlParam ParamByName(string nm)
		{
			return ParamByName(nm, true);
		}

	}
}
