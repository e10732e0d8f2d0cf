using System;

using Obratec.DataBinding;

namespace Obratec.CoreLaser.Projection
{
	/// <summary>
	/// A list whose changes between BeginUpdate and EndUpdate are drawn as one; Updating tells
	/// when an update is open.
	/// </summary>
	public class DisplayList : BindingList, IDisposable
	{
		private int _updateDepth;

		/// <summary>
		/// True between the outermost BeginUpdate and its EndUpdate.
		/// </summary>
		public bool Updating
		{
			get { return _updateDepth > 0; }
		}

		public void BeginUpdate()
		{
			if (++_updateDepth == 1)
			{
				RaiseChangedEvent("Updating", EventArgs.Empty);
			}
		}

		public void EndUpdate()
		{
			if (_updateDepth > 0 && --_updateDepth == 0)
			{
				RaiseChangedEvent("Updating", EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
