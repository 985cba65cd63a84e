/*
 * Same packets as its base builder, but unused bytes after the payload are random instead of zero.
 * The header CRC still matches.
 */
using System;

namespace FenvaVo.Amp
{
    public class ObfuscatedBeamAmpMessageBuilder : IDBeamAmpMessageBuilder
    {
        private Random _random = new Random();

        protected override byte[] GetBasicPacket()
        {
            var array = new byte[MessageConstants.PacketSize];
            _random.NextBytes(array);
            return array;
        }
    }
}
