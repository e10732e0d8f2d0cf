using System;
using System.Collections;
using System.Threading;

using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Projection.Projection2D.Controls
{
	/// <summary>
	/// A menu of icons a laser projects; the operator selects an icon by pointing at it.
	/// </summary>
	public interface IMenu2D : IList, IDisplayable, IDisposable
	{
		int ActivationTime
		{
			get;
			set;
		}

		double Angle
		{
			get;
			set;
		}

		double Margin
		{
			get;
			set;
		}

		ICoord2D Origin
		{
			get;
			set;
		}

		string SelectedIconName
		{
			get;
			set;
		}

		/// <summary>
		/// The icon of that name, or null.
		/// </summary>
		IObject2D this[string name]
		{
			get;
		}

		/// <summary>
		/// Waits up to timeout milliseconds (-1: no limit) for an icon to be selected and returns
		/// its name, or null when none was.
		/// </summary>
		string WaitForSelection(int timeout);
	}

	/// <summary>
	/// A projected menu of Icon2D items.
	/// </summary>
	public class Menu2D : BindingList, IMenu2D
	{
		private int _activationTime;
		private double _angle;
		private bool _displaying;
		private double _margin;
		private ICoord2D _origin = new Coord2D();
		private string _selectedIconName;
		private ManualResetEvent _selected = new ManualResetEvent(false);

		public int ActivationTime
		{
			get { return _activationTime; }
			set
			{
				if (_activationTime != value)
				{
					_activationTime = value;
					RaiseChangedEvent("ActivationTime", EventArgs.Empty);
				}
			}
		}

		public double Angle
		{
			get { return _angle; }
			set
			{
				if (_angle != value)
				{
					_angle = value;
					RaiseChangedEvent("Angle", EventArgs.Empty);
				}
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

		public double Margin
		{
			get { return _margin; }
			set
			{
				if (_margin != value)
				{
					_margin = value;
					RaiseChangedEvent("Margin", EventArgs.Empty);
				}
			}
		}

		public ICoord2D Origin
		{
			get { return _origin; }
			set
			{
				if (new Coord2D(_origin) != new Coord2D(value))
				{
					_origin = value;
					RaiseChangedEvent("Origin", EventArgs.Empty);
				}
			}
		}

		public string SelectedIconName
		{
			get { return _selectedIconName; }
			set
			{
				if (_selectedIconName != value)
				{
					_selectedIconName = value;
					if (value != null)
					{
						_selected.Set();
					}
					RaiseChangedEvent("SelectedIconName", EventArgs.Empty);
				}
			}
		}

		public IObject2D this[string name]
		{
			get
			{
				foreach (Icon2D icon in this)
				{
					if (icon != null && icon.Name == name)
					{
						return icon;
					}
				}
				return null;
			}
		}

		public string WaitForSelection(int timeout)
		{
			// A selection made before this call does not count.
			SelectedIconName = null;
			_selected.Reset();
			return _selected.WaitOne(timeout, false) ? SelectedIconName : null;
		}

		public void Dispose()
		{
			_selected.Close();
		}
	}
}
