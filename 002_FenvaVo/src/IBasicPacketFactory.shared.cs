/*
 * Contract for allocating packet buffers at the default or a given size.
 */
namespace FenvaVo
{
    public interface IBasicPacketFactory
    {
        byte[] GetBasicPacket();

        byte[] GetBasicPacket(ushort size);
    }
}
