using System;

namespace FenvaVo.Amp
{
    // This version of the Kennet message builder pads its 64-byte packets with random bytes instead of zeros,
    // so that the unused part of each message is obfuscated.
    //
    public class ObfuscatedKennetAmpMessageBuilder : KennetAmpMessageBuilder
    {
        private Random _random = new Random();

        /// <summary>
        /// Random padding alters bytes 4 to 63, and therefore the header CRC, on every call, even
        /// for identical input.
        /// </summary>
        protected override byte[] GetBasicPacket()
        {
            byte[] packet = new byte[MessageConstants.PacketSize];
            _random.NextBytes(packet);

            return packet;
        }
    }
}
