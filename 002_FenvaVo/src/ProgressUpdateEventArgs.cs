using System;

namespace FenvaVo
{
    /// <summary>
    /// Event data carrying one integer progress value.
    /// </summary>
    public class ProgressUpdateEventArgs : EventArgs
    {
        public int Value { get; set; }
    }
}
