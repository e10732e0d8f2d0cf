using System;

using Obratec.Application.LaserEdge.Tool;

namespace Obratec.Application.LaserEdge
{
	/// <summary>
	/// A target of the tool handed to a laser.
	/// </summary>
	public class Target
	{
		private ToolTarget _toolTarget;

		public Target(ToolTarget toolTarget)
		{
			_toolTarget = toolTarget;
		}

		public ToolTarget ToolTarget
		{
			get { return _toolTarget; }
		}
	}
}
