/*
 * Rejects any packet that is not exactly PacketSize bytes. Otherwise it builds a version from
 * bytes 4, 5 and 6 as major, minor and build.
 */
using System;

namespace FenvaVo.Amp
{
    public class IDCoreAmpMessageParser : IAmpMessageParser
    {
        public Version ParseFirmwareHandshake(byte[] message)
        {
            if (message.Length != MessageConstants.PacketSize)
            {
                throw new ArgumentException("Message was an invalid size for an ID Core packet.");
            }

            return new Version(message[4], message[5], message[6]);
        }
    }
}
