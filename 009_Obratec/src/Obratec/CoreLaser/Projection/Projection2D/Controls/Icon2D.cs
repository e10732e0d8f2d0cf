using System;

using Obratec.Coordinates;

namespace Obratec.CoreLaser.Projection.Projection2D.Controls
{
	/// <summary>
	/// A named outline, such as one button of a projected menu.
	/// </summary>
	public class Icon2D : Object2D
	{
		private string _name;

		public Icon2D(string name, IPolygon2D outline) : base(new IPolygon2D[] { outline })
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}

	/// <summary>
	/// An icon that can show its text beside it, or the text alone.
	/// </summary>
	public class TextIcon2D : Icon2D
	{
		private bool _showText;
		private bool _showIconWithText = true;

		public TextIcon2D(string name, IPolygon2D outline) : base(name, outline)
		{
		}

		public bool ShowText
		{
			get { return _showText; }
			set
			{
				if (_showText != value)
				{
					_showText = value;
					RaiseChangedEvent("ShowText", EventArgs.Empty);
				}
			}
		}

		public bool ShowIconWithText
		{
			get { return _showIconWithText; }
			set
			{
				if (_showIconWithText != value)
				{
					_showIconWithText = value;
					RaiseChangedEvent("ShowIconWithText", EventArgs.Empty);
				}
			}
		}
	}
}
