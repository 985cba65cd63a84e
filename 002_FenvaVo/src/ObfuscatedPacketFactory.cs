/*
 * Builds packet buffers of random bytes, sized to MessageConstants.PacketSize unless a size is
 * given.
 */
using System;

namespace FenvaVo
{
    public class ObfuscatedPacketFactory : IBasicPacketFactory
    {
        #region IBasicPacketFactory Members

        private Random _random = new Random();

        public byte[] GetBasicPacket()
        {
            return GetBasicPacket(MessageConstants.PacketSize);
        }

        public byte[] GetBasicPacket(ushort size)
        {
            var data = new byte[size];
            // A size of zero yields an empty array.
            _random.NextBytes(data);
            return data;
        }

        #endregion
    }
}
