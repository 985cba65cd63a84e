/*
 * Accepts only PacketSize-byte handshakes, throwing ArgumentException otherwise. The version comes
 * from bytes 4, 5 and 6 as major, minor and build.
 */
using System;

namespace FenvaVo.Amp
{
    class KennetAmpMessageParser : IAmpMessageParser
    {
        public Version ParseFirmwareHandshake(byte[] message)
        {
            if (message.Length != MessageConstants.PacketSize)
            {
                throw new ArgumentException("Message was an invalid size for a Kennet packet.");
            }

            return new Version(message[4], message[5], message[6]);
        }
    }
}
