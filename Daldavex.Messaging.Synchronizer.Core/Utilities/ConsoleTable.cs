using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    /// <summary>
    /// Text table with a column for each public property that is not [Ignore] and a row for each
    /// item, written line by line through Engine.Logger.
    /// </summary>
    public class ConsoleTable
    {
        private readonly List<string> _columns;
        private readonly List<string[]> _rows;

        private ConsoleTable(List<string> columns, List<string[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        /// <summary>
        /// A null item gives a row of empty cells.
        /// </summary>
        public static ConsoleTable From<T>(IEnumerable<T> values)
        {
            var properties = typeof(T).GetProperties().Where(p => !Attribute.IsDefined(p, typeof(IgnoreAttribute))).ToList();

            return new ConsoleTable(
                properties.Select(p => p.Name).ToList(),
                values.Select(value => properties.Select(p => value == null ? "" : p.GetValue(value)?.ToString() ?? "").ToArray()).ToList());
        }

        /// <summary>
        /// Only the Default layout is drawn.
        /// </summary>
        public void Write(Format format = Format.Default)
        {
            var widths = _columns.Select((column, i) => _rows.Select(row => row[i].Length).Append(column.Length).Max()).ToList();
            var divider = $" {new string('-', widths.Sum() + 3 * widths.Count + 1)}";

            Engine.Logger.WriteLine(divider);
            Engine.Logger.WriteLine(Line(_columns, widths));
            Engine.Logger.WriteLine(divider);
            foreach (var row in _rows)
            {
                Engine.Logger.WriteLine(Line(row, widths));
            }
            Engine.Logger.WriteLine(divider);
            Engine.Logger.WriteLine("");
            Engine.Logger.WriteLine($" Count: {_rows.Count}");
        }

        private static string Line(IEnumerable<string> cells, List<int> widths)
        {
            return $" | {string.Join(" | ", cells.Select((cell, i) => cell.PadRight(widths[i])))} |";
        }
    }
}
