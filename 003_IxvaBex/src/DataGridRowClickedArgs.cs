using System;
using System.Windows.Controls;

namespace IxvaBex
{
    /// <summary>
    /// The row clicked in a DoubleClickDataGrid and the item bound to it (a Patch or an EffectPatch).
    /// </summary>
    public class DataGridRowClickedArgs : EventArgs
    {
        public DataGridRow DataGridRow { get; set; }
        public object DataGridRowItem { get; set; }
    }
}
