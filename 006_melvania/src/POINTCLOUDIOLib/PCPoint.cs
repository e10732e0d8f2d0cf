// Stand-in: the rest of the point-cloud COM library's interop declarations (the coclass interfaces, the point and the bounding box) that the DxExport files call; the COM server itself is outside code and can't be activated under Mono.
using System;
using System.Runtime.InteropServices;

namespace POINTCLOUDIOLib
{
	[ComImport, Guid("707858CA-3541-4604-BA42-62FB0DBB2101"), CoClass(typeof(PCReadPTCClass))]
	public interface PCReadPTC : IPCReadPTC
	{
	}

	[ComImport, Guid("A054FB95-046A-4B4C-B026-C54B21A58F26"), CoClass(typeof(PCWritePTCClass))]
	public interface PCWritePTC : IPCWritePTC
	{
	}

	/// <summary>
	/// A point of a PTC file: coordinates, colour components and the colour mode.
	/// </summary>
	[ComImport, Guid("AAE42DCA-0B43-4B2A-A134-E52548B99381")]
	public interface IPCPoint
	{
		[DispId(1)] double X { get; set; }
		[DispId(2)] double Y { get; set; }
		[DispId(3)] double Z { get; set; }
		[DispId(4)] byte Red { get; set; }
		[DispId(5)] byte Green { get; set; }
		[DispId(6)] byte Blue { get; set; }
		[DispId(7)] ColorMode Color { get; set; }
	}

	[ComImport, Guid("AAE42DCA-0B43-4B2A-A134-E52548B99381"), CoClass(typeof(PCPointClass))]
	public interface PCPoint : IPCPoint
	{
	}

	[ComImport, Guid("F6B66463-CC8D-4D34-8F48-DEF5932FFC6C"), ClassInterface(ClassInterfaceType.None)]
	public class PCPointClass : IPCPoint, PCPoint
	{
		[DispId(1)] public virtual extern double X { get; set; }
		[DispId(2)] public virtual extern double Y { get; set; }
		[DispId(3)] public virtual extern double Z { get; set; }
		[DispId(4)] public virtual extern byte Red { get; set; }
		[DispId(5)] public virtual extern byte Green { get; set; }
		[DispId(6)] public virtual extern byte Blue { get; set; }
		[DispId(7)] public virtual extern ColorMode Color { get; set; }
	}

	/// <summary>
	/// The bounding box IPCReadPTC.GetBoundingBox fills; the files read none of its members.
	/// </summary>
	[ComImport, Guid("3FE9A03C-664E-4992-86EE-A1DFA51B635C")]
	public interface PCBoundingbox
	{
	}
}
