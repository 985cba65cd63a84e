using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Windows;

namespace IxvaBex.Utilities
{
    public static class DragEventArgsExtensions
    {
        /// <summary>
        /// The items of type T being dropped. The Toolkit's drag targets put an ItemDragEventArgs
        /// in the data, holding the dragged items as a SelectionCollection. A PanelDragDropTarget
        /// drags the panel's child itself; where that is a DataGrid, its selected rows are the items
        /// meant.
        /// </summary>
        public static IEnumerable<T> GetData<T>(this DragEventArgs e)
        {
            ItemDragEventArgs args = e.Data.GetData(typeof(ItemDragEventArgs)) as ItemDragEventArgs;
            SelectionCollection selections = (args != null) ? args.Data as SelectionCollection : null;
            if (selections == null)
            {
                return Enumerable.Empty<T>();
            }

            return selections.SelectMany(s => (s.Item is DataGrid) ? ((DataGrid)s.Item).SelectedItems.OfType<T>() : new[] { s.Item }.OfType<T>());
        }
    }
}
