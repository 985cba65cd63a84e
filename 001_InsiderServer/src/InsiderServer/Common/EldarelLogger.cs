using System.Text;

namespace InsiderServer.Common
{
    public static class EldarelLogger
    {
        private static object _lock = new object();
        private static ProtocolLogger _logger;
        private static ILogController _controller;

        /// <summary>
        /// Sets the log controller.
        /// </summary>
        public static void SetController(ILogController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">A string to log</param>
        public static void Log(string message)
        {
            lock (_lock)
            {
                // The logger is created lazily on the first Log call, because SetController may
                // run after this class is loaded.
                if (_logger == null)
                {
                    CreateLogger();
                }
            }

            // Still null when no controller has been set, in which case the message is dropped.
            if(_logger != null)
            {
                _logger.Write(message, ProtocolLogger.Direction.Internal);
            }
        }

        /// <summary>
        /// Formats an array of bytes into a standard string.
        /// </summary>
        /// <param name="bytes">The byte array to format.</param>
        /// <param name="count">The number of bytes to format.</param>
        /// <returns>Formatted string.</returns>
        public static string FormatBytes(byte[] bytes, int count)
        {
            string retVal = "ERROR";

            // A null array or a count longer than the array gives "ERROR" instead of throwing; a
            // count of zero gives an empty string.
            if (bytes != null && count <= bytes.Length)
            {
                string prefix = "0x", separator = ", ";
                var stringBuilder = new StringBuilder();            

                for (int i = 0; i < count; i++)
                {
                    // Lowercase hex here, unlike the uppercase ProtocolLogger dump: bytes 0x0A,
                    // 0xFF format as "0x0a, 0xff, ".
                    string byteAsString = bytes[i].ToString("x2");

                    stringBuilder.Append(prefix + byteAsString + separator);
                }

                retVal = stringBuilder.ToString();
            }

            return retVal;
        }

        private static void CreateLogger()
        {
            if (_controller != null)
            {
                _logger = new ProtocolLogger(_controller);
            }
        }
    }
}
