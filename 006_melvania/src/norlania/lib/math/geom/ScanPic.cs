using System;
using System.Collections.Generic;
using zendenix.control;
using zendenix.geometry;
using zendenix.verify;
using norlania.lib.system;
using melvania.core.math.geom;
using melvania.core.math;
using melvania.core;

#pragma warning disable 0219,0612,0114,0168,0108

namespace norlania.lib.math.geom {
	using VectorArray = List<VD>;

	public delegate void EVProcPreviewEnd(Object ob, EVProcPreviewEndArgs args);
	/// <summary>
	/// Renders the values from aMin to aMax as colours from cMin to cMax.
	/// </summary>
	public interface IImageConverter {
		System.Drawing.Bitmap Get(Int32 aMin, Int32 aMax, System.Drawing.Color cMin, System.Drawing.Color cMax);
	  }
	public interface IRegionConverter {
		double[][] ToAngle(System.Drawing.Rectangle[] pixel);
	  }
	public interface IScanPicCS {
		/// <summary>
		/// Декартова задача
		/// </summary>
		GridRect GridRect { get; }
		/// <summary>
		/// Перевод в координаты захвата изображения(камеры)
		/// </summary>
		bool GetXY     (Int32 up,Int32 um, out Int32 xr, out Int32 yr);
		/// <summary>
		/// Unlike GetXY, this returns fractional coordinates rather than rounded integers.
		/// </summary>
		bool GetXYF    (Int32 up, Int32 um, out Double x0, out Double y0);
		void GetUV     (Double ix, Double iy, out Double u, out Double v) ;
		VD3     GetPoint  (Double ix, Double iy, Double d);
		VD3     GetPointSph(Double ix, Double iy, Double d);
		
		/// <summary>
		/// GetStripeId, GetStripeInfo and NormStripeId share one stripe numbering.
		/// </summary>
		Int32  GetStripeId(Double um) ;
		bool    GetStripeInfo(Int32 id, out Int32 x0, out Int32 x1, out Int32 y, out Int32 um) ;
		Int32 NormStripeId(Int32 id);

    Int32[,]  ConvertPointsToCoords(Int32[,] _pts);
    /// <summary>
    /// координаты соответствуют по поверхности сенсора 
    /// </summary>
    Double[][] RegionsToDegrees(Int32[][] pixels, bool qydown);
    }
  }
