using System;
using System.Collections;

using Obratec.Coordinates;
using Obratec.CoreLaser.Projection.Text;

namespace Obratec.CoreLaser.Projection.Projection3D.Controls
{
	/// <summary>
	/// What a text icon shows of its text.
	/// </summary>
	[Serializable]
	public enum TextIconMode
	{
		Name,
		Description
	}

	/// <summary>
	/// A named icon written as text on the tool; the laser draws it from its text base, so it
	/// holds no paths of its own.
	/// </summary>
	[Serializable]
	public class TextIcon3D : IObject3D
	{
		private string _name;
		private TextConverter _converter;
		private bool _showIconWithText;
		private TextIconMode _textIconMode;
		private bool _showText = true;

		public TextIcon3D(string name, TextBase textBase)
		{
			_name = name;
			_converter = new TextConverter(textBase);
		}

		public string Name
		{
			get { return _name; }
		}

		public TextConverter Converter
		{
			get { return _converter; }
		}

		public bool ShowIconWithText
		{
			get { return _showIconWithText; }
			set { _showIconWithText = value; }
		}

		public TextIconMode TextIconMode
		{
			get { return _textIconMode; }
			set { _textIconMode = value; }
		}

		public bool ShowText
		{
			get { return _showText; }
			set { _showText = value; }
		}

		public IPolygon3D this[int index]
		{
			get { throw new ArgumentOutOfRangeException("index"); }
		}

		public object Clone(IPolygon3D[] polygons)
		{
			return MemberwiseClone();
		}

		public int Count
		{
			get { return 0; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public void CopyTo(Array array, int index)
		{
		}

		public IEnumerator GetEnumerator()
		{
			return new object[0].GetEnumerator();
		}
	}
}
