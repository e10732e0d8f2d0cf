namespace LedControls {
	using System.Threading;
	using Obratec.DataBinding;
	/// The LedLine class represents a Line of the Led Signs.
	/// This class is a [Bindable] BindingList

	public class LedLine : BindingList {

		#region Fields
		private LedFont myFont;

		private int mySize;

		private bool myVisible;

        protected Mutex _syncMutex;

		private int myIndex;

		private bool myAvailable;

		private int myLineNumber;
        #endregion

		#region Constructors
		/// <summary>
		/// myIndex is assigned twice, and the index argument is the value that remains. New lines
		/// start available and visible.
		/// </summary>
		internal LedLine(int index,int size) : base() {
			myVisible = true;
			myIndex = 1;
			_syncMutex = new Mutex(false);
			mySize = size;
			myIndex = index;
			myAvailable = true;
		}
		#endregion

		/// <summary>
		/// This is an internal method used to keep track of the lines available for this Led Object.
		/// </summary>
		public bool Available {
			get { 
				return myAvailable;
			}
			set {
				myAvailable = value;
			}
		}


		#region Properties
		/// <summary>
		///	Gets and sets the Visible Property of the Line Class.
		/// </summary>
		public bool Visible {
			get {
				return myVisible;
			}
			set {
				if (myVisible != value) {
					_syncMutex.WaitOne();
					try {
						myVisible = value;

						RaiseChangedEvent("Visible", new System.EventArgs());
					}
					finally {
						_syncMutex.ReleaseMutex();
					}
				}
			}
		}
		/// <summary>
		/// Gets and sets the Font Parameter Class
		/// </summary>
		public LedFont Font {
			get {
				return myFont;
			}
			set {
				if (myFont != value) {
					_syncMutex.WaitOne();
					try {
						myFont = value;

						RaiseChangedEvent("Font", new System.EventArgs());
					}  
					finally {
						_syncMutex.ReleaseMutex();
					}
				}
			}
		}

		/// <summary>
		/// Gets and sets the size of the line.
		/// </summary>
		public int Size {
			get {
				return mySize;
			}
			set {
				if (mySize != value) {
					_syncMutex.WaitOne();
					try {
						mySize = value;

						RaiseChangedEvent("Size", new System.EventArgs());
					}
					finally {
						_syncMutex.ReleaseMutex();
					}
				}
			}
		}

		/// <summary>
		/// This is an internal method used to keep track of the lines available for this Led Object.
		/// </summary>
		public void Release() {
			_syncMutex.WaitOne();
			try
			{
				// Marks the line free again, so GetLine can hand it out once more.
				myAvailable = true;

				RaiseChangedEvent("Released", new System.EventArgs());
			}
			finally
			{
				_syncMutex.ReleaseMutex();
			}
		}
		/// <summary>
		/// This is an internal method used to keep track of the lines available for this Led Object.
		/// </summary>
		public int Index {
			get { 
				return myIndex;
			}
		}

		/// <summary>
		/// This property represents the Actual Line number in the Led Sign list.
		/// </summary>
		public int LineNumber {
			get {
				return myLineNumber;
			}

			set {
				if (myLineNumber != value) {
					// LineNumber changes take no mutex and raise no change event.
					myLineNumber = value;
				}
			}
		}
		#endregion

		#region Methods
		public override int Add(object item) {
			// Only LedField items are accepted. Anything else throws ArgumentException.
			if (item is LedField) {
				_syncMutex.WaitOne();
				try {
					int newitem = base.Add(item);

					return newitem;
				} 
				finally {
					_syncMutex.ReleaseMutex();
				}
			} 
			else {
				throw new System.ArgumentException();
			}
		}

		public override void Insert(int index, object item) {
			if (item is LedField) {
				_syncMutex.WaitOne();
				try {
					base.Insert(index,item);
				}
				finally {
					_syncMutex.ReleaseMutex();
				}
			}
			else {
				throw new System.ArgumentException();
			}
		}

		public override void RemoveAt(int index) {
			_syncMutex.WaitOne();
			try {
				// An index at or beyond Count is silently ignored.
				if (Count > 0 && index < Count) {
					base.RemoveAt(index);
				}
			}
			finally {
				_syncMutex.ReleaseMutex();
			}
		}

		public override void Remove(object value) {
			if (value is LedField) {
				_syncMutex.WaitOne();
				try {
					int RemoveIndex = IndexOf(value);

					base.RemoveAt(RemoveIndex);
				}
				finally {
					_syncMutex.ReleaseMutex();
				}
			}
			else {
				throw new System.ArgumentException();
			}
		}

		public override void Clear() {
			_syncMutex.WaitOne();
			try {
				// Clear removes all items, then raises the "Clear" change.
				while (Count > 0) {
					base.RemoveAt(Count - 1);
				}
				RaiseChangedEvent("Clear", new System.EventArgs());;
			}
			finally {
				_syncMutex.ReleaseMutex();
			}
		}

		protected override void SubItem_Changed(IBindingSource sender, string path, System.EventArgs arguments) {
			// A change in a field is reported as ItemChanged at that field's position in the list.
			RaiseListChangedEvent(new BindingListChangedEventArgs(BindingListChangedType.ItemChanged,IndexOf(sender)));
		}
		#endregion
	}
}
