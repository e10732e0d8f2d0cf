using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

using melvania.sc.HWCore;

using melvania.lib.Gen;


namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Заглушка для перемнных, которых ещё нет в прошивке HW
	/// </summary>
	public class CBUSDummy : CBUSHParameter
	{
		/// <summary>
		/// Placeholder parameter that always converts to 0, whatever value is requested.
		/// </summary>
		public CBUSDummy(CBUSParams _id, CBUSStation _st):
			base(_id, _st)
		{ }

		protected override int _ConvertValue()
		{ return 0; }
	}

}
