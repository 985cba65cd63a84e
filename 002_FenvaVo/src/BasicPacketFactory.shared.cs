/*
 * Allocates zero-filled packet buffers; the parameterless overload gives PacketSize (64) bytes.
 */
namespace FenvaVo
{
    public class BasicPacketFactory : IBasicPacketFactory
    {
        public byte[] GetBasicPacket()
        {
            return this.GetBasicPacket(MessageConstants.PacketSize);
        }

        public byte[] GetBasicPacket(ushort size)
        {
            return new byte[size];
        }
    }
}
