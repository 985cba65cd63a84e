/*
 * Packet framing sizes: a 64-byte packet with a 4-byte header leaves 60 data bytes.
 */
namespace FenvaVo
{
    public static class MessageConstants
    {
        public const uint SuccessValue = 0x0001B5B5;
        public const int PacketSize = 64;
        public const int HeaderSize = 4;
        public const int MaximumSinglePacketDataSize = PacketSize - HeaderSize;
    }
}
