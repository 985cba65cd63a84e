/*
 * Extension method that collects the DataGridRow for each item in a grid's ItemsSource, scrolling
 * each item into view so that its row exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;

namespace IxvaBex.Utilities
{
    public static class DataGridUtilities
    {
        public static List<DataGridRow> GetRows(this DataGrid grid) 
        {
            List<DataGridRow> rows = new List<DataGridRow>();
            if (grid.ItemsSource == null) { return rows; }
            foreach (var item in grid.ItemsSource)
            {
                // The first column is needed here and in the next line. Items whose row still
                // can't be found are skipped, so the list may be shorter than the source.
                grid.ScrollIntoView(item, grid.Columns.First());

                FrameworkElement cell = grid.Columns.First().GetCellContent(item)?.Parent as FrameworkElement;
                DataGridRow row = cell == null ? null : DataGridRow.GetRowContainingElement(cell);

                if (row != null)
                {
                    rows.Add(row);
                }
            }

            return rows;
        }
    }

}
