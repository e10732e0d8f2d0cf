/*
 * Names a string property whose current value ExpandableListConverter uses as an element's row
 * name, but only when that value is non-empty.
 */
using System;

namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
    public class DisplayNamePropertyAttribute : Attribute
    {
        private string property;
        public DisplayNamePropertyAttribute(string property)
        {
            this.property = property;
        }

        public string Property
        {
            get { return property; }
        }
    }
}
