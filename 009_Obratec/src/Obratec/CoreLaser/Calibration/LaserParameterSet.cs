using System;
using System.Collections;

namespace Obratec.CoreLaser.Calibration
{
	/// <summary>
	/// One parameter of a laser model; a locked parameter keeps its value while calibrating.
	/// </summary>
	[Serializable]
	public class LaserParameter
	{
		private string _name;
		private bool _locked;

		public LaserParameter(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public bool Locked
		{
			get { return _locked; }
			set { _locked = value; }
		}
	}

	/// <summary>
	/// The parameters of a laser model, in refinement order.
	/// </summary>
	[Serializable]
	public class LaserParameterSet : CollectionBase
	{
		public LaserParameter this[int index]
		{
			get { return (LaserParameter)InnerList[index]; }
		}

		/// <summary>
		/// True when every parameter is locked; setting it locks or unlocks them all.
		/// </summary>
		public bool Locked
		{
			get
			{
				foreach (LaserParameter parameter in InnerList)
				{
					if (!parameter.Locked) return false;
				}
				return true;
			}
			set
			{
				foreach (LaserParameter parameter in InnerList)
				{
					parameter.Locked = value;
				}
			}
		}

		public int Add(LaserParameter parameter)
		{
			return InnerList.Add(parameter);
		}
	}
}
