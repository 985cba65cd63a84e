namespace IxvaBex.Utilities
{
    /// <summary>
    /// Provides methods for managing a log file on the user's machine.
    /// </summary>
    internal interface IEldarelLog
    {
        /// <summary>
        /// Writes a line of text to the log file.
        /// </summary>
        /// <param name="message">The text to write to the log.</param>
        void WriteLine(string message);
    }
}
