/*
 * Names a bool property; when it is true, the converters show the marked class's properties, or
 * the marked property, as read-only in the grid.
 */
using System;

namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Property|AttributeTargets.Interface)]
    public class ReadOnlyTestAttribute : Attribute
    {
        private string propertyToTest;
        public ReadOnlyTestAttribute(string propertyToTest)
        {
            this.propertyToTest = propertyToTest;
        }

        public string PropertyToTest
        {
            get { return this.propertyToTest; }
        }
    }
}
