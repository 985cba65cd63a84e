/*
 * Gives the program one static logging entry point that builds a single file-backed writer on
 * first use. Every write is serialised under one lock and prefixed with the UTC time in round-trip
 * format. EldarelDebug opens its file for appending when constructed and closes the writer on
 * Dispose.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace IxvaBex.Utilities
{
    /// <summary>
    /// Static logger usable anywhere
    /// </summary>
    public static class EldarelLogger
    {
        private static IEldarelLog _logger;
        private static object _lock = new Object();

        public static void Log(string message)
        {
            // The lock also guards the lazy creation below, so concurrent first calls open the log
            // file only once.
            lock (_lock)
            {
                if (_logger == null)
                {
                    _logger = new EldarelDebug(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".INSIDERClient.log"));
                }
                _logger.WriteLine(DateTime.UtcNow.ToString("O") + " - " + message);
            }
        }

        public static string FormatBytes(byte[] bytes, int count)
        {
            string prefix = "0x";
            string suffix = ", ";

            var sb = new System.Text.StringBuilder();

            for (int i = 0; i < 6; ++i)
            {
                // The format "x2" gives two lowercase hex digits, so a byte of 10 is appended as
                // "0x0a, ".
                string hs = bytes[i].ToString("x2");
                sb.Append(prefix + hs + suffix);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// File-backed log writer.  Messages are currently discarded.
    /// </summary>
    public class EldarelDebug : IDisposable, IEldarelLog
    {
        private const string _defaultPath = "eldarel.log";

        private System.IO.Stream _logFile;
        private StreamWriter _writer;


        public void WriteLine(string message)
        {
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                _writer.Close();
                _writer = null;
            }
        }

        public EldarelDebug()
        {
            Initialize(_defaultPath);
        }

        public EldarelDebug(string path)
        {
            Initialize(path);
        }

        private void Initialize(string path)
        {
            // FileMode.Append creates the file if it is absent and starts at its end; an open
            // failure propagates out of the constructor.
            _logFile = System.IO.File.Open(path, FileMode.Append);
            _writer = new StreamWriter(_logFile);
        }
    }
}
