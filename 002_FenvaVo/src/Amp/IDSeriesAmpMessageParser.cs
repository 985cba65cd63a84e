/*
 * Reads the firmware version from an ID Series handshake reply. Bytes 4, 5 and 6 give minor,
 * revision and major, except that a reply whose byte 3 is 0x02 reports major 0.
 */
using System;

namespace FenvaVo.Amp
{
    public class IDSeriesAmpMessageParser :  IAmpMessageParser
    {
        public Version ParseFirmwareHandshake(byte[] byArrMessage)
        {
            if(byArrMessage.Length != MessageConstants.PacketSize)
            {
                throw new ArgumentException("Message is not a valid size for an ID Series packet.");
            }

            // Example: with byte 3 of 0x05 and bytes 4 to 6 of 3, 1, 2, the result is 2.3.1.
            int major = IsThisAnOldIDSeries(byArrMessage) ? 0 : Convert.ToInt32(byArrMessage[6]);
            int minor = Convert.ToInt32(byArrMessage[4]);
            int revision = Convert.ToInt32(byArrMessage[5]);
            
            return new Version(major, minor, revision);
        }

        private static bool IsThisAnOldIDSeries(byte[] byArrMessage)
        {
            return byArrMessage[3] == 0x02;
        }
    }
}
