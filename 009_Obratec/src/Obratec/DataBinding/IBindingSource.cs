using System;
using System.Collections;

namespace Obratec.DataBinding
{
	/// <summary>
	/// Raised by a bindable object when the property at <paramref name="path"/> changes.
	/// </summary>
	public delegate void ChangedEventHandler(IBindingSource sender, string path, EventArgs args);

	/// <summary>
	/// A bindable object: its properties are reached by path ("A.B[2].C") and it reports changes.
	/// </summary>
	public interface IBindingSource
	{
		event ChangedEventHandler PropertyChanged;
		object this[string path] { get; set; }
		BindingProperty GetProperty(string name);
		BindingProperty GetProperty(string name, object[] parameters);
		BindingMethod GetMethod(string name, params Type[] argumentTypes);
	}

	/// <summary>
	/// A bindable list: changes of its items are reported through ListChanged.
	/// </summary>
	public interface IBindingList : IBindingSource, IList
	{
		event ChangedEventHandler ListChanged;
	}

	/// <summary>
	/// One bound property or field of an object.
	/// </summary>
	public interface IBindingMember
	{
		string Name { get; }
		object Parent { get; }
		object Value { get; set; }
		bool CanWrite { get; }
		BindingEventSet Events { get; }
	}

	public enum BindingListChangedType
	{
		ItemAdded,
		ItemDeleted,
		ItemChanged,
		Reset
	}

	public class BindingListChangedEventArgs : EventArgs
	{
		private BindingListChangedType _listChangedType;
		private int _newIndex;

		public BindingListChangedEventArgs(BindingListChangedType listChangedType) : this(listChangedType, -1)
		{
		}

		public BindingListChangedEventArgs(BindingListChangedType listChangedType, int newIndex)
		{
			_listChangedType = listChangedType;
			_newIndex = newIndex;
		}

		public BindingListChangedType ListChangedType
		{
			get { return _listChangedType; }
		}

		/// <summary>
		/// Index of the added, deleted or changed item; -1 for a reset.
		/// </summary>
		public int NewIndex
		{
			get { return _newIndex; }
		}
	}
}
