using System;

namespace IxvaBex.Amp
{
    /// <summary>
    /// Event arguments for an event which reports a percentage progress
    /// </summary>
    public class ProgressUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Percentage progress of a task
        /// </summary>
        public int Value { get; set; }
    }
}
