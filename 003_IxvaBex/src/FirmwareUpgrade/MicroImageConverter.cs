/*
 * Reads the embedded firmware text resource once and turns each non-empty line into a byte array,
 * for sending as data packets. The first caller of GetFirmwareDataPackets builds the single
 * instance under a lock. Later callers get the same list. Building also sets the static CRC, which
 * is copied from App.MicroAppCRC rather than computed from the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace IxvaBex.FirmwareUpgrade
{
    public class MicroImageConverter
    {
        #region Singleton pattern.
        static MicroImageConverter m_converterInstance = null;
        static readonly object m_padlock = new Object();

        public static List<byte[]> GetFirmwareDataPackets()
        {
            lock (m_padlock)
            {
                if (m_converterInstance == null)
                {
                    m_converterInstance = new MicroImageConverter();
                }

                // The same list object is returned on every call, so callers share it and any
                // change one caller makes is seen by all of them.
                return m_converterInstance.m_lstFirmwareBytes;
            }
            
        }

        //Constructor.
        MicroImageConverter()
        {
            m_lstFirmwareBytes = new List<byte[]>();
            // The resource name is the namespace prefix joined with App.MicroFirmwareFilename.
            Stream firmwareStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("IxvaBex.FirmwareUpgrade." + App.MicroFirmwareFilename);

            using (StreamReader firmwareReader = new StreamReader(firmwareStream))
            {
                while (!firmwareReader.EndOfStream)
                {
                    string nextLine = firmwareReader.ReadLine();

                    // Blank lines produce no packet, so the packet count equals the number of
                    // non-empty lines.
                    if (nextLine != "")
                    {
                        List<byte> nextDataPacket = new List<byte>();
                        //we expect the line to start with an S.
                        string hexString = nextLine.Substring(1);

                        //Go through all bytes in pairs.
                        for (int i = 0, iMax=hexString.Length; i < iMax; i+=2)
                        {
                            
                            // Each pair of characters forms one byte, high nybble first. For
                            // example, "1F" gives (1 << 4) + 15 = 31. A line with an odd number of
                            // characters after the first makes Substring throw.
                            byte firstNybble = byte.Parse(hexString.Substring(i, 1), System.Globalization.NumberStyles.HexNumber);
                            byte secondNybble = byte.Parse(hexString.Substring(i + 1, 1), System.Globalization.NumberStyles.HexNumber);
                            byte nextByte = Convert.ToByte((firstNybble << 4) + secondNybble);
                            nextDataPacket.Add(nextByte);
                        }

                        this.m_lstFirmwareBytes.Add(nextDataPacket.ToArray());
                    }
                }

                // Runs after every line has been parsed, so CRC is set by the time the first
                // caller receives the list.
                CalculateCRC();
            }
        }
        //Properties.
        public static ushort CRC { get; set; }
        #endregion

        private void CalculateCRC()
        {
            // Copies the CRC from application settings.
            CRC = App.MicroAppCRC;
        }

        //Variables.
        List<byte[]> m_lstFirmwareBytes;

    }
}
