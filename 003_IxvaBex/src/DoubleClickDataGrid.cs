using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaBex
{
    /// <summary>
    /// A DataGrid that reports double clicks and right clicks on its rows, which the Silverlight
    /// DataGrid has no events for.
    /// </summary>
    public class DoubleClickDataGrid : DataGrid
    {
        public event EventHandler<DataGridRowClickedArgs> RowDoubleClicked;
        public event EventHandler<DataGridRowClickedArgs> RowRightClicked;

        public DoubleClickDataGrid()
        {
            this.LoadingRow += new EventHandler<DataGridRowEventArgs>(DoubleClickDataGrid_LoadingRow);
        }

        /// <summary>
        /// Rows are recycled, so a row that is loaded again has its handlers removed before they
        /// are added, to keep one of each per row.
        /// </summary>
        void DoubleClickDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // The row marks the left button press handled when it selects itself, so the handler
            // asks for handled events too.
            e.Row.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Row_MouseLeftButtonDown));
            e.Row.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Row_MouseLeftButtonDown), true);
            e.Row.MouseRightButtonDown -= new MouseButtonEventHandler(Row_MouseRightButtonDown);
            e.Row.MouseRightButtonDown += new MouseButtonEventHandler(Row_MouseRightButtonDown);
        }

        void Row_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                OnRowDoubleClicked((DataGridRow)sender);
            }
        }

        /// <summary>
        /// The press is left unhandled, so the grid's own MouseRightButtonDown handler still runs.
        /// </summary>
        void Row_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnRowRightClicked((DataGridRow)sender);
        }

        protected virtual void OnRowDoubleClicked(DataGridRow row)
        {
            if (RowDoubleClicked != null)
                RowDoubleClicked(this, new DataGridRowClickedArgs() { DataGridRow = row, DataGridRowItem = row.DataContext });
        }

        protected virtual void OnRowRightClicked(DataGridRow row)
        {
            if (RowRightClicked != null)
                RowRightClicked(this, new DataGridRowClickedArgs() { DataGridRow = row, DataGridRowItem = row.DataContext });
        }
    }
}
