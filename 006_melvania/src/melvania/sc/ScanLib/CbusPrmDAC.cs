using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;

using melvania.lib.Gen;


namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Устройство вывода аналогового сигнала DAC4822
	/// </summary>
	public class CbusPrmDAC : CBUSHParameter
	{
		/// <summary>
		/// Количество бит на входе регистра DAC.
		/// DAC4822 - 12 бит
		/// DAC121S101 - 12 бит
		/// DAC121C081 - 12 бит
		/// </summary>
		public int bits;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="_id">Идентификатор апаратного параметра</param>
		/// <param name="_fb">Функциональный блок к которого должен принадлежать это параметр</param>
		/// <param name="number">Номер блока ЦАП на модуле FSIU</param>
		/// <param name="_bits">Количество бит на входе регистра DAC</param>
		public CbusPrmDAC(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int _bits)
			:base (_id, _fb)
		{
			// The DAC number is stored as the parameter offset and also picks the channel bit in
			// the conversion.
			ParameterOffset = number;
			bits = _bits;
		}

		/// <summary>
		/// Конструктор наследуемый из первой версии, когда ещё не были представлены другие типы ЦАП
		/// </summary>
		/// <param name="_id"></param>
		/// <param name="_fb"></param>
		/// <param name="number"></param>
		public CbusPrmDAC(CBUSParams _id, CBUSFunctionalBlock _fb, int number):this(_id, _fb, number, 4)
		{ }
		

		protected override int _ConvertValue()
		{
			// The bits field is not used here; conversion always takes 12 data bits.
			return CBUSconv_DAC(_SValue, ParameterOffset);
		}
		

		/// <summary>
		/// The result has bit 0 set to 1, bit 1 set to the channel (lowest bit of k), and the 12
		/// data bits in reversed order at bits 2..13. For example, v=1, k=0 gives 0x2001.
		/// </summary>
		public static int CBUSconv_DAC(int v, int k)
		{
			int d = 0;

			k &= 0x01;
			d = 1 | k << 1;
			for(int n =0; n<12; n++)
			{
				int b=(v>>n)&1;
				d |= b<<(13-n);
			}

			return d;
		}
	}
}
