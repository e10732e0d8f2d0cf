/*
 * Names a bool property whose false value hides the marked class or property. When placed on a
 * property, the converter reads the bool from that property's own value.
 */
using System;

namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface)]
    public class VisibleTestAttribute : Attribute
    {
        private string propertyToTest;
        public VisibleTestAttribute(string propertyToTest)
        {
            this.propertyToTest = propertyToTest;
        }

        public string PropertyToTest
        {
            get { return this.propertyToTest; }
        }
    }
}
