using System;
using Obratec.DataBinding;

namespace LedInternal
{
	/// <summary>
	/// Summary description for TextFrame.
	/// </summary>
	public abstract class TextFrame : BindingList
	{
		#region Protected Members
			protected LedConnections.ILedConnection myConnection;
			protected byte myPosition;
			protected byte myColor;
			protected bool myVisible;
			protected int mySize;
		#endregion

		private int myIndex;

		public abstract IntString CreateStringField(LedControls.LedString stringcontrol, ref LedConnections.ILedConnection connection);
		public abstract IntBlank CreateBlankField(int size, ref LedConnections.ILedConnection connection);

		/// <summary>
		/// Copies the index and size from the line control, then subscribes to its list and
		/// property events.
		/// </summary>
		public TextFrame(ref LedControls.LedLine linecontrol, ref LedConnections.ILedConnection connection)
		{
			myVisible = true;
			myConnection = connection;

			myIndex = linecontrol.Index;
			mySize = linecontrol.Size;


			linecontrol.ListChanged+=new ChangedEventHandler(LineControl_ListChanged);
			((BindingSource) linecontrol).PropertyChanged+=new ChangedEventHandler(LineControl_PropertyChanged);
		}

		public int Index
		{
			get {return myIndex;}
			set {myIndex = value;}
		}

		public void SetConnection(ref LedConnections.ILedConnection connection)
		{
			myConnection = connection;
			foreach(LedInternal.IintField f in this)
				f.SetConnection(ref connection);
		}

		/// <summary>
		/// Only LedString items create a field. Fields follow the blank filler at index 0 in the
		/// order of their control items, so the field of item n comes after the fields of the
		/// LedString items before n.
		/// </summary>
		public virtual void LineControl_ListChanged(Obratec.DataBinding.IBindingSource sender, string path, EventArgs args)
		{
			BindingListChangedEventArgs e = (BindingListChangedEventArgs) args;
			if( e.ListChangedType == BindingListChangedType.ItemAdded)
			{
				LedInternal.IintField f;
				Type t = ((BindingList) sender)[e.NewIndex].GetType();
				if(t.ToString() == "LedControls.LedString")
				{
					f = CreateStringField((LedControls.LedString)((BindingList) sender)[e.NewIndex],ref this.myConnection);
					this.Insert(1 + StringsBefore((BindingList) sender, e.NewIndex),f);
				}
			}

			if( e.ListChangedType == BindingListChangedType.ItemDeleted)
			{
				// The deleted item had a field only if the frame now holds more fields than the
				// line holds LedString items.
				if(this.Count - 1 > StringsBefore((BindingList) sender, ((BindingList) sender).Count))
					this.RemoveAt(1 + StringsBefore((BindingList) sender, e.NewIndex));
			}

			//Clear Content
			if( e.ListChangedType == BindingListChangedType.Reset)
			{
				// Removes everything between the first and last item through InnerList without
				// events, then RemoveAt(1) raises one event. For example, a count of 5 removes 3
				// items, then 1 more, leaving only item 0.
				int count = this.Count;
				for(int i = 1; i < count -1; i++)
					this.InnerList.RemoveAt(1); //Needs to be inner to avoid causing event
				this.RemoveAt(1);
			}

		}

		/// <summary>
		/// The number of LedString items before index in the line control.
		/// </summary>
		private static int StringsBefore(BindingList linecontrol, int index)
		{
			int strings = 0;
			for(int i = 0; i < index; i++)
				if(linecontrol[i].GetType() == typeof(LedControls.LedString))
					strings++;
			return strings;
		}

		/// <summary>
		/// Visible reaches every field and then the frame. Released and Clear are re-raised so that
		/// LineFrame queues them.
		/// </summary>
		public virtual void LineControl_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string path, EventArgs args)	
		{
			switch(path)
			{
				case "Visible":
				{
					foreach(LedInternal.IintField f in this)
						f.Visible = ((LedControls.LedLine) sender).Visible;

					Visible = ((LedControls.LedLine) sender).Visible;
					break;
				}
				case "Size":
				{
					this.Size = ((LedControls.LedLine) sender).Size;
					break;
				}
				case "Released":
				{
					RaiseChangedEvent("Released",EventArgs.Empty);
					break;
				}
				case "Clear":
				{
					RaiseChangedEvent("Clear",EventArgs.Empty);
					break;
				}
			}
		}

		protected override void SubItem_Changed(Obratec.DataBinding.IBindingSource sender, string path, EventArgs arguments)
		{
			// Child changes are re-raised with an "Item." prefix on their path.
			RaiseChangedEvent("Item." + path, arguments);
		}

		#region Bindable Porperties 
		public int Size
		{
			get {return mySize;}
			set
			{ 
				mySize = value;
				RaiseChangedEvent("Size",EventArgs.Empty);
			}
		}

		public byte Color
		{
			get {return myColor;}
			set {myColor = value;}
		}

		public byte Position
		{
			get {return myPosition;}
			set {myPosition = value;}
		}

		public bool Visible
		{
			get {return myVisible;}
			set
			{ 
				myVisible = value;
				RaiseChangedEvent("Visible",EventArgs.Empty); 
			}
		}
		#endregion
	}
}
