/*
 * Sends log messages to one shared logger: a client logger over the amp connection when logging is
 * on, otherwise a null logger.
 */
using System;
using IxvaBex.USB;

namespace IxvaBex.Logging
{
    public static class InsiderLogger
    {
        private static ILogger _logger;

        static InsiderLogger()
        {
            // Chosen once from App.IsLoggingActive; any later ShouldLog call replaces it.
            ShouldLog(App.IsLoggingActive);
        }

        public static void ShouldLog(bool shouldLog)
        {
            _logger = shouldLog ?
                (ILogger)new ClientLogger(AmpConnection.Instance) : new NullLogger();
        }

        public static void Log(string message)
        {
            _logger.Log(message);
        }

        public static void Log(Exception ex)
        {
            _logger.Log(ex.ToString());
        }
    }
}
