/*
 * Specializes the scanner library for deflection scanning by building scan starters, scanner info
 * objects and the module manager builder. Both starter factories ask Modules for its deflection
 * system. Modules must be a DeflectionModuleManager, or the cast throws. Only
 * FBSphericalDeflection produces a ScanSphericalStarter. CreateScanStarter also attaches a
 * ScanWriterN carrying the header and the parameters file, while CreateScanPreview leaves the
 * writer to the caller.
 */
using System;
using melvania.sc;
using melvania.sc.ScanDeflection;
using melvania.lib.Gen;
using System.IO;
using melvania.lib.RelPRV;
using melvania.sc.ScanLib;
using melvania.sc.MelraVex;
using melvania.sc.InitModules;

namespace melvania.sc.Deflection
{
	public class ScannerLibDeflection : ScannerLib
	{
		/// <summary>
		/// Set only by the three-argument constructor; the two-argument constructor leaves it null.
		/// </summary>
		private IBsScanApi.IScannerCalculator m_Calc;


		public ScannerLibDeflection(TextWriter xlog, IPrvContentS _prvC)
			:base(xlog, _prvC)
		{
		}

		public ScannerLibDeflection(TextWriter xlog, IPrvContentS _prvC, IBsScanApi.IScannerCalculator _calc)
			: base(xlog, _prvC)
		{
			m_Calc = _calc;
		}

		/// <summary>
		/// Создает сканирующий начальник с именем файла, связанным с сохраняемой секцией
		/// </summary>
		/// <param name="sh">Содержимое заголовка файла - передается создаваемому сканеру</param>
		/// <returns></returns>
		override public IScanRun CreateScanStarter(ScanHeaderInfo sh)
		{
			ScanWriterN sw;

			// A failure while creating or configuring the writer is logged and reported as a null
			// return, so callers must check for null before using the starter.
			try
			{
				sw = new ScanWriterN(fn);
				sw.Params = sh;
				sw.ScanParametersFile = OpModes.ScanParametersFile;
			}
			catch (Exception ex)
			{
				Env.WriteLine("File open error: {0}", ex.Message);
				return null;
			}

			// The writer already exists at this point; an unsupported deflection system throws
			// here instead of returning null.
			IDeflectionScan ds = ((DeflectionModuleManager)Modules).DeflectionSystem();
			ScanSphericalStarter scanner;
			if (ds is FBSphericalDeflection)
			{
				scanner = new ScanSphericalStarter(Modules, OpModes);
			}
			else
			{
				throw new Exception("Internal error: Delfection system not supported");
			}

			scanner.ScanWriter = sw;

			return scanner;
		}

		/// <summary>
		/// Создает  сканирующий начальник без привязки к файлу. Этим режимом можно пользоваться в случае,
		/// когда контроллер самостоуятельно запускает начальника, и предоставляет ему писателя файла.
		/// </summary>
		/// <returns></returns>
		public ScanSphericalStarter CreateScanPreview()
		{
			IDeflectionScan ds = ((DeflectionModuleManager)Modules).DeflectionSystem();
			ScanSphericalStarter scanner;
			if (ds is FBSphericalDeflection)
			{
				scanner = new ScanSphericalStarter(Modules, OpModes);
			}
			else
			{
				throw new Exception("Internal error: Delfection system not supported");
			}

			return scanner;
		}

		public override ScannerInfo CreateScannerInfo(melvania.lib.RelPRV.ScannerIdentification si)
		{
			// A null identification, or any deflection system other than SPHERICAL, falls back to
			// the generic ScannerInfo.
			if (si!=null && (si.DeflectionSystem == DEFLECTIONSYSTEM.SPHERICAL))
			{
				return new SphericalScannerInfo(Modules);
			}

			return new ScannerInfo(Modules);
		}

		public override ModuleManagerBuilder CreateModuleManagerBuilder()
		{
			// The handler is created once on first use and reused by every later builder.
			if (InitErrorHandler == null)
			{
				InitErrorHandler = new ErrorHandler();
			}

			return new DeflectionModuleManagerBuilder(PrvContentRO, InitErrorHandler);
		}

	}
}
