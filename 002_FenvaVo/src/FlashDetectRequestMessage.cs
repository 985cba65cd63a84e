/*
 * Serialises the query asking whether flash is installed: the GUI-internal type and
 * IsFlashInstalled ID go in bytes 0 and 1, and zero goes in byte 3.
 */
namespace FenvaVo
{
    public class FlashDetectRequestMessage : Message
    {
        public FlashDetectRequestMessage()
        { }

        public FlashDetectRequestMessage(IBasicPacketFactory packetFactory)
            : base(packetFactory)
        { }

        public override byte[] ToBytes()
        {
            byte[] result = PacketFactory.GetBasicPacket();

            result[0] = (byte)enMessageType.GUI_Internal;
            result[1] = (byte)enGuiInternalMessageID.IsFlashInstalled;
            // Byte 2 is never written, so it keeps whatever the factory put there.
            result[3] = (byte)0x00;

            return result;
        }
    }
}
