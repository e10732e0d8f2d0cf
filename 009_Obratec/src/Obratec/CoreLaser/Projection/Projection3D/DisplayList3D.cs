/*
 * Holds the 3D objects one laser draws, together with the projection and focus settings that apply
 * to them all. Update batching comes from DisplayList and item-change reporting from BindingList.
 * Each setting raises a change event named after its property, and only when the new value differs
 * from the stored one.
 */
using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Projection.FocusMonitoring;

namespace Obratec.CoreLaser.Projection.Projection3D
{
	/// <summary>
	/// Objects drawn on the tool, with the drawing and focus settings they share.
	/// </summary>
	public class DisplayList3D : DisplayList, IDisplayList3D, IProjectable, IFocusable
	{
		private bool _displaying = true;
		private double _errorTolerance;
		/// <summary>
		/// Displaying starts true and both factors start at 1. The other settings start at zero,
		/// false or the first enum value, which is Normal for ProjectionMode.
		/// </summary>
		private double _jumpToleranceFactor = 1;
		private ProjectionMode _projectionMode;
		private bool _monitorFocus;
		private double _focusToleranceFactor = 1;
		private bool _hasFocus;

		/// <summary>
		/// Hides the base indexer to return IObject3D. An item put in through Add(object) that is
		/// not an IObject3D makes this get throw InvalidCastException.
		/// </summary>
		public new IObject3D this[int index]
		{
			get { return (IObject3D)base[index]; }
		}

		/// <summary>
		/// Adds the objects one at a time, so each raises its own ItemAdded. Bracket the call with
		/// BeginUpdate and EndUpdate to have them drawn as one.
		/// </summary>
		public void AddRange(IObject3D[] objects)
		{
			foreach (IObject3D item in objects)
			{
				Add(item);
			}
		}

		public bool Displaying
		{
			get { return _displaying; }
			set
			{
				if (_displaying != value)
				{
					_displaying = value;
					RaiseChangedEvent("Displaying", EventArgs.Empty);
				}
			}
		}

		public double ErrorTolerance
		{
			get { return _errorTolerance; }
			set
			{
				if (_errorTolerance != value)
				{
					_errorTolerance = value;
					RaiseChangedEvent("ErrorTolerance", EventArgs.Empty);
				}
			}
		}

		public double JumpToleranceFactor
		{
			get { return _jumpToleranceFactor; }
			set
			{
				if (_jumpToleranceFactor != value)
				{
					_jumpToleranceFactor = value;
					RaiseChangedEvent("JumpToleranceFactor", EventArgs.Empty);
				}
			}
		}

		public ProjectionMode ProjectionMode
		{
			get { return _projectionMode; }
			set
			{
				if (_projectionMode != value)
				{
					_projectionMode = value;
					RaiseChangedEvent("ProjectionMode", EventArgs.Empty);
				}
			}
		}

		public bool MonitorFocus
		{
			get { return _monitorFocus; }
			set
			{
				if (_monitorFocus != value)
				{
					_monitorFocus = value;
					RaiseChangedEvent("MonitorFocus", EventArgs.Empty);
				}
			}
		}

		public double FocusToleranceFactor
		{
			get { return _focusToleranceFactor; }
			set
			{
				if (_focusToleranceFactor != value)
				{
					_focusToleranceFactor = value;
					RaiseChangedEvent("FocusToleranceFactor", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Whether the laser sees the drawing in focus.
		/// </summary>
		public bool HasFocus
		{
			get { return _hasFocus; }
			set
			{
				if (_hasFocus != value)
				{
					_hasFocus = value;
					RaiseChangedEvent("HasFocus", EventArgs.Empty);
				}
			}
		}
	}
}
