using System;

namespace FenvaVo.Amp
{
    // Based upon the ObfuscatedKennetAmpMessageBuilder - this works for IDCore-based amps.
    //
    public class ObfuscatedAmpMessageBuilder : IDCoreAmpMessageBuilder
    {
        private Random _random = new Random();

        /// <summary>
        /// Each call returns fresh random bytes, so identical packets differ in padding and CRC.
        /// </summary>
        protected override byte[] GetBasicPacket()
        {
            byte[] packet = new byte[MessageConstants.PacketSize];
            _random.NextBytes(packet);

            return packet;
        }
    }
}
