using System;
using System.Collections.Generic;
using System.IO;
using FenvaVo;
using System.Reflection;
using IxvaBex;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Parses the embedded DSP image once per process into upload packets. All callers share the
    /// result.
    /// </summary>
    public class DspImageConverter
    {
        /// <summary>
        /// Singleton implementation
        /// </summary>
        static DspImageConverter m_converterInstance = null;

        /// <summary>
        /// Thread lock for access security
        /// </summary>
        private static readonly Object m_padlock = new object();

        /// <summary>
        /// Returned as the same instance to every caller, not as a copy.
        /// </summary>
        private List<byte[]> m_lstFirmwareDataMessages;

        /// PUBLIC
        public static UInt16 CRC { get; set; }
        /// <summary>
        /// The lock ensures only one instance is built. If the constructor throws, the instance
        /// stays null and the next call parses again.
        /// </summary>
        public static List<byte[]> GetFirmwareDataPackets()
        {
            // Thread lock
            lock (m_padlock)
            {
                if (m_converterInstance == null)
                {
                    // Create the converter
                    m_converterInstance = new DspImageConverter();
                }

                // Return this
                return m_converterInstance.m_lstFirmwareDataMessages;
            }
        }

        /// <summary>
        /// Each non-empty line gives 4 bytes from the hex digits at character positions 2 to 9; the
        /// other characters are ignored. For example, "xx12AB34CD" gives 0x12, 0xAB, 0x34, 0xCD.
        /// </summary>
        private DspImageConverter()
        {
            // Ctor
            m_lstFirmwareDataMessages = new List<byte[]>();

            // Import our dsp firmware
            // String manipulation to split into correct message packet lengths
            using (var inputReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("IxvaBex.FirmwareUpgrade." + App.DspFirmwareFilename)))
            {
                List<byte> currentMessageByteBuffer = new List<byte>();
                while (!inputReader.EndOfStream)
                {
                    // Only lines exactly equal to empty are skipped. A shorter line makes
                    // Substring throw, and a non-hex digit makes Parse throw.
                    String entry = inputReader.ReadLine();

                    // Ignore empty strings (blank lines in file)
                    if (entry == String.Empty) continue;

                    // Read the bytes from the current line
                    for (int i = 2; i <= 8; i += 2) // 2, 4, 6, 8
                    {
                        // Extract bytes
                        byte firstNybble = Byte.Parse(entry.Substring(i, 1), System.Globalization.NumberStyles.HexNumber);
                        // Each digit is 0 to 15, so (firstNybble << 4) + secondNybble is at most
                        // 255 and never overflows a byte.
                        byte secondNybble = Byte.Parse(entry.Substring(i + 1, 1), System.Globalization.NumberStyles.HexNumber);

                        // Assign into byte
                        byte current = Convert.ToByte((firstNybble << 4) + secondNybble);

                        // Add to the list
                        currentMessageByteBuffer.Add(current);
                    }

                    // If we've reached 60 bytes (4 bytes from each line of the firmware file), add this packet to list of messages to send
                    if (currentMessageByteBuffer.Count == 60)
                    {
                        // Add this data packet to the message list to send
                        m_lstFirmwareDataMessages.Add(currentMessageByteBuffer.ToArray());

                        // Clear the buffer for the next message
                        currentMessageByteBuffer.Clear();
                    }
                }


                // Any leftovers??
                if (currentMessageByteBuffer.Count != 0)
                {
                    // The last packet may be shorter but always holds a multiple of 4 bytes. For
                    // example, 17 lines give 68 bytes: a 60-byte packet and an 8-byte packet. An
                    // empty file gives an empty list.
                    m_lstFirmwareDataMessages.Add(currentMessageByteBuffer.ToArray());
                }

                // The CRC is not computed from the parsed bytes. App.DspCRC is copied into the
                // static property.
                CalculateCRC();
            }
        }

        private void CalculateCRC()
        {
            // Return the current CRC of the dsp firmware
            DspImageConverter.CRC = App.DspCRC;
        }
 
    }
}
