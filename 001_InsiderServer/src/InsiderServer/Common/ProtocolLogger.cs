/*
 * Protocol log output goes to a swappable inner sink: a file writer while the controller reports
 * logging active, otherwise a sink that drops everything. The constructor reads the controller's
 * current flag and then subscribes to its change event, so every toggle replaces the sink. Both
 * public Write overloads only forward to whichever sink is current. The file sink writes one line
 * per call, made of an "O"-format UTC timestamp, the direction name, a colon and the text, and
 * flushes each line.
 */
using System;
using System.IO;
using System.Text;
using FenvaVo;


namespace InsiderServer.Common
{
    public class ProtocolLogger
    {
        public enum Direction
        {
            Incoming,
            Outgoing,
            Internal
        }

        private Logging _logger;

        /// <summary>
        /// The controller must be non-null. Its flag is read before subscribing, so the first sink
        /// matches the state at construction time.
        /// </summary>
        public ProtocolLogger(ILogController controller)
        {
            SetCorrectLogger(controller.IsLoggingActive);
            controller.IsLoggingActiveChanged += ChangeLoggingState;
        }

        /// <summary>
        /// With the file sink, each byte becomes "0x", two uppercase hex digits and ", ". For
        /// example {1, 255} is logged as "0x01, 0xFF, ", keeping the trailing separator.
        /// </summary>
        public void Write(byte[] data, Direction direction = Direction.Internal)
        {
            _logger.Write(data, direction);
        }

        public void Write(string message, Direction direction = Direction.Internal)
        {
            _logger.Write(message, direction);
        }

        private void ChangeLoggingState(object sender, FlagChangedEventArgs e)
        {
            SetCorrectLogger(e.Value);
        }

        private void SetCorrectLogger(bool shouldLog)
        {
            // Each switch to on creates a new FileLogging, which truncates the log file; the
            // previous instance is disposed first, so its file is closed and can be opened again.
            (_logger as IDisposable)?.Dispose();
            _logger = shouldLog ? new FileLogging() : (Logging)new NoLogging();
        }

        /// <summary>
        /// The virtual methods are empty, so a subclass that overrides nothing, such as NoLogging,
        /// silently discards every message.
        /// </summary>
        private abstract class Logging
        {
            public virtual void Write(byte[] data, Direction direction)
            {
            }

            public virtual void Write(string message, Direction direction)
            {
            }
        }

        private class NoLogging : Logging
        {
        }

        private class FileLogging : Logging, IDisposable
        {
            private const string DEFAULT_FILENAME = "EldarelINSIDER.log";
            
            private object _lock = new object();
            private string _logPath;
            private FileStream _file;
            private StreamWriter _writer;

            public FileLogging()
            {
                // The log lives in the folder returned for SpecialFolder.Personal under a fixed
                // name, so every instance writes to the same file.
                _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DEFAULT_FILENAME);
                _file   = File.Open(_logPath, FileMode.Create);
                _writer = new StreamWriter(_file);
            }

            /// <summary>
            /// Each field is set to null after closing, so a second Dispose does nothing. The
            /// writer is closed before the underlying stream.
            /// </summary>
            public void Dispose()
            {
                if (_writer != null)
                {
                    _writer.Close();
                    _writer = null;
                }

                if (_file != null)
                {
                    _file.Close();
                    _file = null;
                }
            }

            public override void Write(byte[] data, Direction direction)
            {
                WriteBytesAsString(data, direction);
            }

            public override void Write(string data, Direction direction)
            {
                WriteString(data, direction);
            }

            private void WriteBytesAsString(byte[] data, Direction direction)
            {
                var builder = new StringBuilder();

                foreach (var b in data)
                {
                    builder.AppendFormat("0x{0}, ", b.ToString("X2"));
                }

                WriteString(builder.ToString(), direction);
            }

            private void WriteString(string data, Direction direction)
            {
                // The lock keeps concurrent callers from interleaving partial lines. Flushing
                // after each line makes entries reach the file without waiting for the writer's
                // buffer to fill.
                lock (_lock)
                {
                    // A call with direction Outgoing and text "hello" produces "<timestamp>
                    // Outgoing: hello".
                    var formattedString = string.Format("{0} {1}: {2}", DateTime.UtcNow.ToString("O"),
                                                        Enum.GetName(typeof(Direction), direction),
                                                        data);
                    _writer.WriteLine(formattedString);
                    _writer.Flush();
                }
            }
        }

        private class ConsoleLogging : Logging
        {
            private object _lock = new object();

            public override void Write(byte[] data, Direction direction)
            {
                WriteBytesAsString(data, direction);
            }

            public override void Write(string data, Direction direction)
            {
                WriteString(data, direction);
            }

            private void WriteBytesAsString(byte[] data, Direction direction)
            {
                var builder = new StringBuilder();

                foreach (var b in data)
                {
                    builder.AppendFormat("0x{0}, ", b.ToString("X2"));
                }

                WriteString(builder.ToString(), direction);
            }

            private void WriteString(string data, Direction direction)
            {
                lock (_lock)
                {
                    var formattedString = string.Format("{0} {1}: {2}", DateTime.UtcNow.ToString("O"),
                                                        Enum.GetName(typeof(Direction), direction),
                                                        data);
                    Console.WriteLine(formattedString);
                }
            }
        }
    }
}
