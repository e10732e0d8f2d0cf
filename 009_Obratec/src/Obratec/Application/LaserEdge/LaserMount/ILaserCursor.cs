/*
 * Contract for a named cursor with a 2D location that can also be displayed, bound to data and
 * disposed, with a Drop method and a Dropped event.
 */
using System;

namespace Obratec.Application.LaserEdge.LaserMount
{
    using Obratec.Coordinates;
    using Obratec.DataBinding;

    public interface ILaserCursor
        : IDisposable
        , IDisplayable
        , IBindingSource
    {
        string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from property grids, yet serialized to XML as a Coord2D element.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlElement(typeof(Coord2D))]
        Coord2D Location
        {
            get;
            set;
        }

        event System.EventHandler Dropped;
        void Drop();

    }
}
