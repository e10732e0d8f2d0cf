/*
 * Wraps an ArrayList so that every change made through Add, Insert, RemoveAt, Remove, Clear or the
 * indexer setter raises ListChanged with the kind of change and its index. Items that are
 * IBindingSource get SubItem_Changed attached to their PropertyChanged while they are in the list.
 * A property change inside an item therefore reaches listeners as ItemChanged. Mutations lock the
 * inner list, and events are raised after the lock is released.
 */
using System;
using System.Collections;

namespace Obratec.DataBinding
{
	/// <summary>
	/// A bindable list: adding, removing and clearing raise ListChanged, and a change inside a
	/// bindable item reaches SubItem_Changed.
	/// </summary>
	[Serializable]
	public class BindingList : BindingSource, IBindingList
	{
		private ArrayList _innerList = new ArrayList();
		[NonSerialized] private ChangedEventHandler _listChanged;
		[NonSerialized] private ChangedEventHandler _subItemHandler;

		public BindingList()
		{
			// One shared delegate instance is attached and later detached, so -= removes exactly
			// the handler that += added.
			_subItemHandler = new ChangedEventHandler(SubItem_Changed);
		}

		public event ChangedEventHandler ListChanged
		{
			add { lock (this) { _listChanged += value; } }
			remove { lock (this) { _listChanged -= value; } }
		}

		/// <summary>
		/// The items without the events: changes made here are not reported.
		/// </summary>
		protected ArrayList InnerList
		{
			get { return _innerList; }
		}

		protected void RaiseListChangedEvent(BindingListChangedEventArgs args)
		{
			// Copies the delegate first, so an unsubscribe on another thread between the null
			// check and the call cannot leave a null to invoke.
			ChangedEventHandler handler = _listChanged;
			if (handler != null)
				handler(this, String.Empty, args);
		}

		/// <summary>
		/// A change in an item is reported as ItemChanged at the item's position.
		/// </summary>
		protected virtual void SubItem_Changed(IBindingSource sender, string path, EventArgs arguments)
		{
			// IndexOf finds the first position, so an item held twice reports the lower index.
			RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.ItemChanged, IndexOf(sender)));
		}

		public virtual int Add(object value)
		{
			int index;
			lock (SyncRoot)
			{
				index = _innerList.Add(value);
				Hook(value, true);
			}
			RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.ItemAdded, index));
			return index;
		}

		public virtual void Insert(int index, object value)
		{
			lock (SyncRoot)
			{
				_innerList.Insert(index, value);
				Hook(value, true);
			}
			RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.ItemAdded, index));
		}

		public virtual void RemoveAt(int index)
		{
			lock (SyncRoot)
			{
				// Unhooks before removing, so the item's later changes no longer reach this list.
				Hook(_innerList[index], false);
				_innerList.RemoveAt(index);
			}
			RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.ItemDeleted, index));
		}

		public virtual void Remove(object value)
		{
			// A value not in the list leaves it unchanged and raises nothing.
			int index = IndexOf(value);
			if (index >= 0)
				RemoveAt(index);
		}

		public virtual void Clear()
		{
			lock (SyncRoot)
			{
				foreach (object item in _innerList)
					Hook(item, false);
				_innerList.Clear();
			}
			// Reset carries no index, since all items went at once.
			RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.Reset));
		}

		private void Hook(object item, bool add)
		{
			IBindingSource source = item as IBindingSource;
			if (source == null)
				return;
			if (add)
				source.PropertyChanged += _subItemHandler;
			else
				source.PropertyChanged -= _subItemHandler;
		}

		public object this[int index]
		{
			get { return _innerList[index]; }
			set
			{
				// The old item is unhooked and the new one hooked inside one lock. ItemChanged is
				// then raised at that index rather than a delete and an add.
				lock (SyncRoot)
				{
					Hook(_innerList[index], false);
					_innerList[index] = value;
					Hook(value, true);
				}
				RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.ItemChanged, index));
			}
		}

		public int IndexOf(object value)
		{
			return _innerList.IndexOf(value);
		}

		public bool Contains(object value)
		{
			return _innerList.Contains(value);
		}

		public int Count
		{
			get { return _innerList.Count; }
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return _innerList; }
		}

		public void CopyTo(Array array, int index)
		{
			_innerList.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _innerList.GetEnumerator();
		}
	}
}
