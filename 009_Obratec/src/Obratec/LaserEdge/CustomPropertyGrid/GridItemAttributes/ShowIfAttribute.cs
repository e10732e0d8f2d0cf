/*
 * Shows the marked property only while a named bool property of its owning object is true. A
 * missing or non-bool property leaves it shown.
 */
using System;

namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowIfAttribute : Attribute
    {

        private string propertyToTest;
        public ShowIfAttribute(string propertyToTest)
        {
            this.propertyToTest = propertyToTest;
        }

        public string PropertyToTest
        {
            get { return this.propertyToTest; }
        }
    }
}
