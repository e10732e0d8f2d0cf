using System;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.ToolStation
{
	/// <summary>
	/// A station where a tool is projected: the tool and one perspective for each laser mount.
	/// </summary>
	public class ToolStation : BindingList
	{
		private string _name = "";
		private Obratec.Application.LaserEdge.Tool.Tool _tool;

		public ToolStation(Obratec.Application.LaserEdge.Tool.Tool tool)
		{
			_tool = tool;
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

		public Obratec.Application.LaserEdge.Tool.Tool Tool
		{
			get { return _tool; }
			set
			{
				if (_tool != value)
				{
					_tool = value;
					RaiseChangedEvent("Tool", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// A change inside a perspective is also raised as a property change, with the
		/// perspective's index in front: "[0].LaserMount.ActiveLaser".
		/// </summary>
		protected override void SubItem_Changed(IBindingSource sender, string path, EventArgs arguments)
		{
			base.SubItem_Changed(sender, path, arguments);
			RaiseChangedEvent(string.Format("[{0}].{1}", IndexOf(sender), path), arguments);
		}

		public new Obratec.Application.LaserEdge.ToolPerspective.ToolPerspective this[int index]
		{
			get { return (Obratec.Application.LaserEdge.ToolPerspective.ToolPerspective)base[index]; }
		}
	}
}
