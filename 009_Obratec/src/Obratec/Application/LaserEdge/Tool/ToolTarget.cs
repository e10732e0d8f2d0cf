using System;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.Tool
{
	/// <summary>
	/// A target fixed on the tool, as the tool's design names it.
	/// </summary>
	public class ToolTarget : BindingSource
	{
		private string _name;
		private string _uniqueID;
		private Units _units = Units.Feet;

		public ToolTarget(string name)
		{
			_name = name;
			_uniqueID = Guid.NewGuid().ToString();
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					RaiseChangedEvent("Name", EventArgs.Empty);
				}
			}
		}

		public string UniqueID
		{
			get { return _uniqueID; }
		}

		/// <summary>
		/// The units the target's lengths are given in.
		/// </summary>
		public Units Units
		{
			get { return _units; }
			set
			{
				if (_units != value)
				{
					_units = value;
					RaiseChangedEvent("Units", EventArgs.Empty);
				}
			}
		}
	}
}
