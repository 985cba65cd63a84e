using System;

namespace IxvaBex.Amp
{
    /// <summary>
    /// Event arguments for events regarding setting and retrieving amp flags.
    /// </summary>
    public class FlagChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Value of the flag
        /// </summary>
        public bool Value { get; set; }
    }
}
