/*
 * Shared callback delegates, error classification flags, progress and logging contracts, colour
 * mapping contracts and a Win32 screen metric import. ILogWin builds on IProgress1, which in turn
 * builds on IProgress, so one log window object can act both as a progress sink and as a text log.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Drawing;
using System.ServiceModel;

namespace melvania.lib.Gen
{
	public delegate void ProgressCallBack(int n);
	public delegate void ErrMessageCallBack(string s);


	public delegate bool FCheckUB(bool clear);
	public delegate void FVV();

	/// <summary>
	/// These are flags, so one location can combine areas, e.g. Hardware | Processing = 6.
	/// </summary>
	[Flags]
	public enum ErrorLocation { ParameterFile = 1, Hardware = 2, Processing = 4, Preferences = 8, Other = 16 };
	/// <summary>
	/// These are also flags, so Error | Warning = 6 marks both levels at once.
	/// </summary>
	[Flags]
	public enum ErrorLevel { Severe = 1, Error = 2, Warning = 4 };
	#region interface IProgress
	public interface IProgress1 : IProgress
	{	void Increment(int val);
		int Progress { get; }
	}

	public interface IProgress
	{	int ProgressMax { get; set; }
		void SetProgress(int val);
		void SetText(string txt);
	}
	#endregion

	public interface ILogWin : IProgress1
	{	TextWriter Log { get; set; }
		TextWriter LogEx { get; set;}
		TextWriter LogMaint { get; }
		bool Maint { get; set; }
		bool CheckUB(bool clear);
		void StartCompute();
		void StopCompute();
		void DoEvents();
		void OutText(string x, Color forecolor, bool bToScreen);
	}

	public interface ILog
	{	void LogOpen(string fn, bool qcrypt);
		void LogClose();
		string LogFileName { get; }
	}

	
	/// <summary>
	/// The checkUB property stores an FCheckUB delegate, which has the same bool(bool) shape as
	/// ILogWin.CheckUB, so that method can be assigned to it directly.
	/// </summary>
	public interface ICompute
	{	FCheckUB checkUB { get; set; }
		event FVV OnStartCompute;
		event FVV OnStopCompute;
	}




	#region interface IRPoint2Color
	public interface IVal2Color
	{	Color Val2Col(double val);
	}

	public interface IRPoint2Color
	{	bool GetColor(ref norlania.lib.math.geom.VD3 point, out Color res);
	}

	public interface IPoint2ARGB
	{	int GetARGB(ref norlania.lib.math.geom.VD3 point);
		int GetARGB(int x, int y);
	}
	#endregion

	#region interface ISelfCreator
	public interface ISelfCreator
	{	object GetObject();
		void Clear();
		bool IsAlive { get; }
	}
	#endregion

	#region enum WindowsFoundationLibrary
	public enum WindowsFoundationLibrary { WCF, WPF, WF, CardSpace }
	#endregion

	#region enum .Net Framework version
	public enum FrameworkVersion { Fx10, Fx11, Fx20, Fx30, Fx35}
	#endregion

	/// <summary>
	/// SetLastError = true keeps the Win32 error code, so Marshal.GetLastWin32Error can read it
	/// right after a GetSystemMetrics call.
	/// </summary>
	static class SafeNativeMethods
	{	[DllImport("user32.dll", SetLastError = true)]
		internal static extern int GetSystemMetrics(SystemMetric smIndex);
	}
}
