namespace IxvaBex.Logging
{
    /// <summary>
    /// The logger used while logging is off: every message is dropped.
    /// </summary>
    public class NullLogger : ILogger
    {
        public void Log(string message)
        {
        }
    }
}
