/*
 * Mirrors a model 2D menu onto a control menu. Six menu properties are bound both ways. The
 * control menu's icons are copied from the model in order and then follow the model's add, delete
 * and reset notifications by index. Any other list change type is ignored here.
 */
#region Using directives

using System;

using Obratec.DataBinding;
using Obratec.CoreLaser.Projection.Projection2D.Controls;

#endregion

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class MenuSynchronizer : SynchronizerBase
	{
		/// <param name="modelMenu">The model</param>
		/// <param name="controlMenu">The view</param>
		public MenuSynchronizer(IMenu2D modelMenu, IMenu2D controlMenu)
			: base(modelMenu as IBindingList, controlMenu as IBindingList)
		{
			BindProperties("ActivationTime", "ActivationTime", SyncDirection.TwoWay);
			BindProperties("Angle", "Angle", SyncDirection.TwoWay);
			BindProperties("Displaying", "Displaying", SyncDirection.TwoWay);
			BindProperties("Margin", "Margin", SyncDirection.TwoWay);
			BindProperties("Origin", "Origin", SyncDirection.TwoWay);
			BindProperties("SelectedIconName", "SelectedIconName", SyncDirection.TwoWay);

			// Icons are appended in model order, so control indices line up with model indices,
			// which the list handlers depend on.
			foreach(Icon2D icon in ModelMenu)
			{
				ControlMenu.Add(icon);
			}
		}

		public IMenu2D ModelMenu
		{
			get { return Model as IMenu2D; }
		}

		public IMenu2D ControlMenu
		{
			get { return View as IMenu2D; }
		}
		
		protected override void Model_ListChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			BindingListChangedEventArgs listArgs = e as BindingListChangedEventArgs;

			if (listArgs != null)
			{
				switch (listArgs.ListChangedType)
				{
					case BindingListChangedType.ItemAdded:
						// The same icon object is inserted at the same position; for example, an
						// add at index 2 inserts ModelMenu[2] at control index 2.
						ControlMenu.Insert(listArgs.NewIndex, ModelMenu[listArgs.NewIndex]);
						break;
					case BindingListChangedType.ItemDeleted:
						// NewIndex is used as the position of the deleted item.
						ControlMenu.RemoveAt(listArgs.NewIndex);
						break;
					case BindingListChangedType.Reset:
						// A reset clears the control menu and copies every model icon again in
						// order.
						ControlMenu.Clear();

						foreach(Icon2D icon in ModelMenu)
						{
							ControlMenu.Add(icon);
						}
						break;
				}
			}

			base.Model_ListChanged (sender, propertyPath, e);
		}
	}
}
