using System;

namespace IxvaBex.Amp
{
    /// <summary>
    /// Event arguments for events regarding the setting and getting of error flags.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Text describing the error; stays null unless whoever raises the event sets it.
        /// </summary>
        public String ErrorMessage { get; set; }
    }
}
