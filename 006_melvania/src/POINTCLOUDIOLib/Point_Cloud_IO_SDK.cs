using System;
using System.Runtime.InteropServices;

namespace POINTCLOUDIOLib
{

	#region Enumerations

	#region ColorMode

	/// <summary>
	/// Defines the color mode.
	/// </summary>
	[ComVisibleAttribute(true)]
	// ReSharper disable once InconsistentNaming
	public enum ColorMode
	{
		/// <summary>
		/// The numeric values cross the COM boundary, so they must stay in step with the type
		/// library.
		/// </summary>
		noColor = 0,
		// ReSharper disable once InconsistentNaming
		grey = 1,
		// ReSharper disable once InconsistentNaming
		rgb = 2
	}
	#endregion

	#region ErrorStatus

	/// <summary>
	/// Defines the errors.
	/// </summary>
	[ComVisibleAttribute(true)]
	// ReSharper disable once InconsistentNaming
	public enum ErrorStatus
	{
		/// <summary>
		/// Values are fixed by the COM library; renumbering would misreport errors returned across
		/// the boundary.
		/// </summary>
		eOk = 0,
		eNoFile = 1,
		eCantOpenFile = 2,
		eNoPointData = 3,
		eMemoryOverflow = 4,
		/// <summary>
		/// Reported when the file was written by a newer format than this library can read.
		/// </summary>
		eOldLibNewerPtc = 5,
		eInvalidPtcFile = 6,
		eUnknown = 7
	}
	#endregion

	#endregion
	#region The PC [Point Cloud] Read PTC Class
	/// <summary>
	/// A class to read the PTC files [the files with very simple format].
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("707858CA-3541-4604-BA42-62FB0DBB2101")]
	[TypeLibTypeAttribute((System.Int16)4288)]
	[ComVisibleAttribute(true)]
	public interface IPCReadPTC
	{
		#region Funtions: one to open; one to close; one to get the next point; one to get the bounding box

		/// <summary>
		/// Open a ptc file.
		/// </summary>
		/// <param name="filename">The file name which include the path.</param>
		[DispId(1)]
		void OpenPTC([In, MarshalAs(UnmanagedType.BStr)] string filename);

		/// <summary>
		/// Close the opened file.
		/// </summary>
		[DispId(2)]
		void ClosePTC();

		/// <summary>
		/// Get the next point in the file.
		/// </summary>
		/// <param name="point">The point that receives the next point of the file.</param>
		/// <returns>If success, [ready to read next point] will return <see langword="true"/>; otherwise, [no more point to read] will return <see langword="false"/>.</returns>
		[DispId(3)]
		bool GetNextPoint([In, Out, MarshalAs(UnmanagedType.Interface)] ref PCPoint point);

		/// <summary>
		/// Get the bounding box of the opened file.
		/// </summary>
		/// <param name="boundingbox">The bounding box <see cref="PCBoundingbox"/>.</param>
		[DispId(4)]
		void GetBoundingBox([In, Out, MarshalAs(UnmanagedType.Interface)] ref PCBoundingbox boundingbox);
		#endregion
	}

	/// <summary>
	/// A FULL implementation of the read-only operations of PTC files.
	/// </summary>
	[ComImportAttribute()]
	[TypeLibTypeAttribute((Int16)2)]
	[GuidAttribute("3D0F9F00-19D4-4A54-97F7-5D01CEF4ECC7")]
	[ClassInterfaceAttribute(ClassInterfaceType.None)]
	[ComVisibleAttribute(true)]
	public class PCReadPTCClass : IPCReadPTC, PCReadPTC
	{
		#region Funtions: one to open; one to close; one to get the next point; one to get the bounding box

		/// <summary>
		/// Open a ptc file.
		/// </summary>
		/// <param name="filename">The file name which include the path.</param>
		[DispId(1)]
		public virtual extern void OpenPTC([In, MarshalAs(UnmanagedType.BStr)] string filename);

		/// <summary>
		/// Close the opened file.
		/// </summary>
		[DispId(2)]
		public virtual extern void ClosePTC();

		/// <summary>
		/// Get the next point in the file.
		/// </summary>
		/// <param name="point">The point that receives the next point of the file.</param>
		/// <returns>If success, [ready to read next point] will return <see langword="true"/>; otherwise, [no more point to read] will return <see langword="false"/>.</returns>
		[DispId(3)]
		public virtual extern bool GetNextPoint([In, Out, MarshalAs(UnmanagedType.Interface)] ref PCPoint point);

		/// <summary>
		/// Get the bounding box of the opened file.
		/// </summary>
		/// <param name="boundingbox">The bounding box <see cref="PCBoundingbox"/>.</param>
		[DispId(4)]
		public virtual extern void GetBoundingBox([In, Out, MarshalAs(UnmanagedType.Interface)] ref PCBoundingbox boundingbox);
		#endregion
	}

	#endregion

	#region The PC [Point Cloud] Write PTC SDK

	#region Enumeration: ErrorStatus

	/// <summary>
	/// Defines the errors.
	/// </summary>
	[ComVisibleAttribute(true)]
	// ReSharper disable once InconsistentNaming
	public enum __MIDL_IPCWritePTC_0001
	{
		/// <summary>
		/// Same numbering as ErrorStatus; the two enums must be kept identical so codes compare one
		/// to one.
		/// </summary>
		eOk = 0,
		eNoFile = 1,
		eCantOpenFile = 2,
		eNoPointData = 3,
		eMemoryOverflow = 4,
		eOldLibNewerPtc = 5,
		eInvalidPtcFile = 6,
		eUnknown = 7
	}
	#endregion

	/// <summary>
	/// An interface class to write PTC files.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("A054FB95-046A-4B4C-B026-C54B21A58F26")]
	[TypeLibTypeAttribute((System.Int16)4288)]
	[ComVisibleAttribute(true)]
	// ReSharper disable once InconsistentNaming
	// ReSharper disable once TypeNameDoesNotMatchFileName
	public interface IPCWritePTC
	{
		#region Functions: one to open; one to close; four to append point

		/// <summary>
		/// Open a ptc file.
		/// </summary>
		/// <param name="filename">The file name which include the path.</param>
		[DispId(1)]
		void OpenPTC([In, MarshalAs(UnmanagedType.BStr)] string filename);

		/// <summary>
		/// Close the opened file.
		/// </summary>
		[DispId(2)]
		void ClosePTC();

		/// <summary>
		/// Append a <see cref="PCPoint"/> instance to the file.
		/// </summary>
		/// <param name="point">An instance of <see cref="PCPoint"/>.</param>
		[DispId(3)]
		void Append([In, MarshalAs(UnmanagedType.Interface)] PCPoint point);

		/// <summary>
		/// Append a no color point to the file.
		/// </summary>
		/// <param name="X">The x coordinate of the point.</param>
		/// <param name="Y">The y coordinate of the point.</param>
		/// <param name="Z">The z coordinate of the point.</param>
		[DispId(4)]
		void AppendPointNotColored([In] double X, [In] double Y, [In] double Z);

		/// <summary>
		/// Append a grey color point to the file.
		/// </summary>
		/// <param name="X">The x coordinate of the point.</param>
		/// <param name="Y">The y coordinate of the point.</param>
		/// <param name="Z">The z coordinate of the point.</param>
		/// <param name="GreyValue">The grey value of the point.</param>
		[DispId(5)]
		void AppendPointGrey([In] double X, [In] double Y, [In] double Z, [In] byte GreyValue);

		/// <summary>
		/// Append a RGB color point to the file.
		/// </summary>
		/// <param name="X">The x coordinate of the point.</param>
		/// <param name="Y">The y coordinate of the point.</param>
		/// <param name="Z">The z coordinate of the point.</param>
		/// <param name="Red">The red component of the point.</param>
		/// <param name="Green">The green component of the point.</param>
		/// <param name="Blue">The blue component of the point.</param>
		[DispId(6)]
		void AppendPointRgb([In] double X, [In] double Y, [In] double Z, [In] byte Red, [In] byte Green, [In] byte Blue);
		#endregion
	}

	/// <summary>
	/// A class to write PTC files.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("B9FA0ADE-8F28-480B-8D20-6009111BD429")]
	[TypeLibTypeAttribute((Int16)2)]
	[ClassInterfaceAttribute(ClassInterfaceType.None)]
	[ComVisibleAttribute(true)]
	public class PCWritePTCClass : IPCWritePTC, PCWritePTC
	{
		#region Functions: one to open; one to close; four to append point

		/// <summary>
		/// Open a ptc file.
		/// </summary>
		/// <param name="filename">The file name which include the path.</param>
		[DispId(1)]
		public virtual extern void OpenPTC([In, MarshalAs(UnmanagedType.BStr)] string filename);

		/// <summary>
		/// Close the opened file.
		/// </summary>
		[DispId(2)]
		public virtual extern void ClosePTC();

		/// <summary>
		/// Append a <see cref="PCPoint"/> instance to the file.
		/// </summary>
		/// <param name="point">An instance of <see cref="PCPoint"/>.</param>
		[DispId(3)]
		public virtual extern void Append([In, MarshalAs(UnmanagedType.Interface)] PCPoint point);

		/// <summary>
		/// Append a no color point to the file.
		/// </summary>
		/// <param name="X">The x coordinate of the point.</param>
		/// <param name="Y">The y coordinate of the point.</param>
		/// <param name="Z">The z coordinate of the point.</param>
		[DispId(4)]
		public virtual extern void AppendPointNotColored([In] double X, [In] double Y, [In] double Z);

		/// <summary>
		/// Append a grey color point to the file.
		/// </summary>
		/// <param name="X">The x coordinate of the point.</param>
		/// <param name="Y">The y coordinate of the point.</param>
		/// <param name="Z">The z coordinate of the point.</param>
		/// <param name="GreyValue">The grey value of the point.</param>
		[DispId(5)]
		public virtual extern void AppendPointGrey([In] double X, [In] double Y, [In] double Z, [In] byte GreyValue);

		/// <summary>
		/// Append a RGB color point to the file.
		/// </summary>
		/// <param name="X">The x coordinate of the point.</param>
		/// <param name="Y">The y coordinate of the point.</param>
		/// <param name="Z">The z coordinate of the point.</param>
		/// <param name="Red">The red component of the point.</param>
		/// <param name="Green">The green component of the point.</param>
		/// <param name="Blue">The blue component of the point.</param>
		[DispId(6)]
		public virtual extern void AppendPointRgb([In] double X, [In] double Y, [In] double Z, [In] byte Red, [In] byte Green, [In] byte Blue);
		#endregion
	}
	#endregion

	#region Point Enumerations
	/// <summary>
	/// Same numbering as ColorMode, so a point's color mode can be cast between the two enums.
	/// </summary>
	[ComVisibleAttribute(true)]
	// ReSharper disable once InconsistentNaming
	public enum __MIDL_IPCPoint_0001
	{
		noColor = 0,
		grey = 1,
		rgb = 2
	}
	#endregion
}
