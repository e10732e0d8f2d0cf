using System;
using melvania.lib.Streaming;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;



namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Строим "цепочку" АЦП для "внутренней" работы.
	/// </summary>

	public abstract class FBADCChainBuilder : ModuleFunctionalBlock, melvania.sc.HWCore.IADC, IFilterBuilder
	{
		#region IADC
		public abstract int GetRefDivider();
		public abstract void SetRefDivider(int n);
		public abstract void DisableRefA();
		#endregion

		#region BY71StageProcessor + additional
		/// <summary>
		/// Каскад извлечения "стоп-бита".
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public abstract ScanChain ScanExtractStopChain(ulong len, StreamScanHelper _h);

		public abstract ScanChainBase ScanExtractStopChain(System.String sFromFile, System.String sToFile, ulong len, StreamScanHelper _h);
		#endregion

		#region Segments
		/// <summary>
		/// Создание фрагмента в режиме записи
		/// </summary>
		/// <returns></returns>
		public abstract ChainSegment CompressAndSaveSegment(IFilterChain scChain, ScanRecordParams sparam, IScanRun scanner);

		/// <summary>
		/// Создание фрагмента в режиме наблюдения
		/// </summary>
		/// <returns></returns>
		public abstract ChainSegment FastScanSegment(IFilterChain scChain, ScanRecordParams sparam, IScanRun scanner);

        /// <summary>
        /// Создание фрагмента в режиме компрессионной обработки
        /// </summary>
        /// <returns></returns>
        public abstract ChainSegment CompressSegment(IFilterChain scChain, ScanRecordParams sparam, IScanRun scanner, melvania.sc.ScanStreaming.IBY71Processor processor);
		#endregion

		public override string GetInfo()
		{
			// Calls into the concrete ADC to read the reference divider, so it may touch the
			// hardware.
			return string.Format("Ref: {0}", this.GetRefDivider());
		}

		public FBADCChainBuilder(melvania.sc.HWCore.ModuleBase m) : base(m)
		{
		}

		/// <summary>
		/// ADC presence is never probed; the block always reports itself as present.
		/// </summary>
		public override bool CheckHardwarePresence()
		{
			FBHardwarePresent = true;
			return FBHardwarePresent;
		}

		public override string name()
		{
			return Id;
		}

		public override string Id { get { return "ADC"; } }
	}
}
