/*
 * Declares a single operation that logs a text message.
 */
namespace IxvaBex.Logging
{
    public interface ILogger
    {
        void Log(string message);
    }
}
