// Stand-in for the real-time location server: holds one cell of located objects and the tag configuration, read from a plain text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ubisense.UBase;
using Ubisense.ULocation;
using ULocationEngine = Ubisense.ULocationEngine;
using ULocationIntegration = Ubisense.ULocationIntegration;

namespace Ubisense
{
    /// <summary>
    /// What the server holds. Its file has one line per tag or located object: id, type, x, y, z
    /// and an optional standard error, separated by commas or blanks; '#' starts a comment.
    /// </summary>
    public static class LocationServer
    {
        internal static readonly Dictionary<string, Cell> Cells = new Dictionary<string, Cell>();
        internal static readonly Dictionary<uint, ULocationEngine.TagConfiguration.TagHasParameters.RowType> TagParameters =
            new Dictionary<uint, ULocationEngine.TagConfiguration.TagHasParameters.RowType>();

        /// <summary>
        /// Reads the file into the cell named after it, which becomes the server's only cell, and
        /// sends each line as a location update to the handlers on that cell. The tag configuration
        /// becomes the file's tags; a tag already configured keeps its parameters.
        /// </summary>
        public static void Load(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Cell cell;
            if (!Cells.TryGetValue(name, out cell))
            {
                Cells.Clear();
                cell = new Cell(name);
                Cells[name] = cell;
            }

            var rows = new List<CellData.Location.RowType>();
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Split('#')[0];
                string[] f = text.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                if (f.Length < 5)
                    throw new FormatException("expected id, type, x, y, z: " + line);
                var row = new CellData.Location.RowType();
                row.object_ = new UObject(ULocationIntegration.Tag.ConvertStringToId(f[0]), new UType(f[1]));
                row.position_.P = new Point(Num(f[2]), Num(f[3]), Num(f[4]));
                row.accuracy_.stderr_ = f.Length > 5 ? Num(f[5]) : 0;
                row.time_ = DateTime.Now;
                rows.Add(row);
            }

            var tags = new Dictionary<uint, ULocationEngine.TagConfiguration.TagHasParameters.RowType>();
            foreach (CellData.Location.RowType row in rows)
            {
                if (row.object_.DynamicType.Name != ULocationIntegration.Tag.TypeName)
                    continue;
                uint id = (uint)row.object_.Id;
                ULocationEngine.TagConfiguration.TagHasParameters.RowType param;
                if (!TagParameters.TryGetValue(id, out param))
                    param = new ULocationEngine.TagConfiguration.TagHasParameters.RowType(new ULocationEngine.Tag(id), new ULocationEngine.QoS(0, 0, 0), "");
                tags[id] = param;
            }
            TagParameters.Clear();
            foreach (var kvp in tags)
                TagParameters[kvp.Key] = kvp.Value;

            foreach (CellData.Location.RowType row in rows)
            {
                CellData.Location.RowType old;
                cell.Rows.TryGetValue(row.object_.Id, out old);
                cell.Rows[row.object_.Id] = row;
                foreach (Action<CellData.Location.RowType, CellData.Location.RowType> handler in cell.Handlers.ToArray())
                    handler(old, row);
            }
        }

        static double Num(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
