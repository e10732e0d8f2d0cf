using System;

using Obratec.Coordinates;

namespace Obratec.CoreLaser.Projection.Text
{
	/// <summary>
	/// Where text is written on the tool: its origin, and the strokes along and up the line, as
	/// offsets from the origin.
	/// </summary>
	[Serializable]
	public class TextBase
	{
		private Coord3D _origin;
		private Coord3D _xStroke;
		private Coord3D _yStroke;
		private double _wrapLength;
		private bool _useSquare;

		/// <summary>
		/// Takes the end points of the strokes.
		/// </summary>
		public TextBase(Coord3D origin, Coord3D xEnd, Coord3D yEnd)
		{
			_origin = origin;
			_xStroke = xEnd - origin;
			_yStroke = yEnd - origin;
		}

		public Coord3D Origin
		{
			get { return _origin; }
		}

		public Coord3D XStroke
		{
			get { return _xStroke; }
		}

		public Coord3D YStroke
		{
			get { return _yStroke; }
		}

		public double WrapLength
		{
			get { return _wrapLength; }
			set { _wrapLength = value; }
		}

		public bool UseSquare
		{
			get { return _useSquare; }
			set { _useSquare = value; }
		}
	}

	/// <summary>
	/// Turns text into strokes on a text base; the laser draws them.
	/// </summary>
	[Serializable]
	public class TextConverter
	{
		private TextBase _textBase;

		public TextConverter(TextBase textBase)
		{
			_textBase = textBase;
		}

		public TextBase TextBase
		{
			get { return _textBase; }
		}
	}
}
