using System;
using System.Collections;
using System.ComponentModel;

namespace Obratec.LaserEdge.CustomPropertyGrid.ExpandableList
{
    /// <summary>
    /// Grid entry for one item of a list: its value is the item, its component is the list, and its
    /// name is the item's text unless DispNameOverride replaces it.
    /// </summary>
    public class ExpandableListPropertyDescriptor : PropertyDescriptor
    {
        private object item;
        private Type listType;
        private string dispName;
        private bool readOnly;

        public ExpandableListPropertyDescriptor(object item, Type listType)
            : base(item.ToString(), null)
        {
            this.item = item;
            this.listType = listType;
            dispName = item.ToString();
        }

        public string DispNameOverride
        {
            get { return dispName; }
            set { dispName = value; }
        }

        public bool Read_Only
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        public override string DisplayName
        {
            get { return dispName; }
        }

        public override bool IsReadOnly
        {
            get { return readOnly; }
        }

        public override Type ComponentType
        {
            get { return listType; }
        }

        public override Type PropertyType
        {
            get { return item.GetType(); }
        }

        public override object GetValue(object component)
        {
            return item;
        }

        /// <summary>
        /// Puts the new value in the item's place in the list.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            IList list = component as IList;
            int index = list.IndexOf(item);
            item = value;
            list[index] = value;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
