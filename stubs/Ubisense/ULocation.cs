// Stand-in for the location server's cells and their location data (ULocation).
using System;
using System.Collections.Generic;
using Ubisense.UBase;

namespace Ubisense.ULocation
{
    public class Cell
    {
        internal readonly string Name;
        internal readonly Dictionary<UInt64, CellData.Location.RowType> Rows = new Dictionary<UInt64, CellData.Location.RowType>();
        internal readonly List<Action<CellData.Location.RowType, CellData.Location.RowType>> Handlers =
            new List<Action<CellData.Location.RowType, CellData.Location.RowType>>();

        internal Cell(string name)
        {
            Name = name;
        }
    }

    /// <summary>A view over several cells; its schema covers the cells loaded into it.</summary>
    public class MultiCell
    {
        public CellData.Schema Schema { get; private set; }

        public MultiCell()
        {
            Schema = new CellData.Schema(false);
        }

        public Dictionary<string, Cell> GetAvailableCells()
        {
            return new Dictionary<string, Cell>(Ubisense.LocationServer.Cells);
        }

        /// <summary>The stand-in holds every cell in memory, so the cell is loaded at once whatever the flag says.</summary>
        public void LoadCell(Cell cell, bool wait)
        {
            if (!Schema.Cells.Contains(cell))
                Schema.Cells.Add(cell);
        }
    }

    public class CellData
    {
        public class Schema
        {
            internal readonly List<Cell> Cells = new List<Cell>();

            public Schema(bool connect)
            {
            }
        }

        public class Location
        {
            public class RowType
            {
                public UObject object_;
                public PositionType position_;
                public DateTime time_;
                public AccuracyType accuracy_;
            }

            public struct PositionType
            {
                public Point P;
            }

            public struct AccuracyType
            {
                public double stderr_;
            }

            /// <summary>Calls the handler with the old and new row of each location update in the schema's cells.</summary>
            public static void AddUpdateHandler(Schema schema, Action<RowType, RowType> handler)
            {
                foreach (Cell cell in schema.Cells)
                    cell.Handlers.Add(handler);
            }
        }
    }
}
