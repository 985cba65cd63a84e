/*
 * Keeps a log file of splash screen descriptor hash codes, one per line, so each hash is written
 * to the file at most once, including across runs. Both constructors call Initialize, which opens
 * or creates the file and loads the stored hashes into memory. Log checks that in-memory list,
 * then adds a new hash to the list and appends it to the file. IsHashPresent only reads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace IxvaBex.SplashScreens
{
    public class XmlSplashLogger
    {
        private const string DEFAULT_FILENAME = "EldarelMarketing.log";
        private string _logPath;
        private List<int> _hashes;

        public XmlSplashLogger()
        {
            string default_full_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DEFAULT_FILENAME);
            Initialize(default_full_path);
        }

        public XmlSplashLogger(string logPath)
        {
            Initialize(logPath);
        }

        public void Log(SplashScreenDescriptor descriptor)
        {
            if (!IsHashPresent(descriptor))
            {
                _hashes.Add(descriptor.GetHashCode());

                using (FileStream fsOut = File.Open(_logPath, FileMode.Append))
                using (StreamWriter strmwrtrOut = new StreamWriter(fsOut))
                {
                    strmwrtrOut.WriteLine(descriptor.GetHashCode());
                }
            }
        }

        public bool IsHashPresent(SplashScreenDescriptor descriptor)
        {
            return _hashes.Contains(descriptor.GetHashCode());
        }

        private void Initialize(string logPath)
        {
            _logPath = logPath;

            string logData = null;
            using (FileStream fsIn = File.Open(logPath, FileMode.OpenOrCreate))
            using (StreamReader strmrdrIn = new StreamReader(fsIn))
            {
                logData = strmrdrIn.ReadToEnd();
            }

            // Split() with no arguments splits on whitespace. The empty pieces left by line breaks
            // are dropped before parsing, and any token that is not an integer makes int.Parse
            // throw.
            _hashes = logData.Split().Where(x => !string.IsNullOrEmpty(x)).Select(x => int.Parse(x)).ToList();
        }


    }
}
