/*
 * Implements ILogger by passing each message straight to the connection's SendLogMessage, with no
 * buffering or filtering.
 */
namespace IxvaBex.Logging
{
    public class ClientLogger : ILogger
    {
        USB.AmpConnection _connection;

        public ClientLogger(USB.AmpConnection connection)
        {
            _connection = connection;
        }

        public void Log(string message)
        {
            _connection.SendLogMessage(message);
        }
    }
}
