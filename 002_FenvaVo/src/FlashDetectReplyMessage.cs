/*
 * Represents the reply to a flash-presence query. It is built either from a flag or by parsing a
 * received packet, and ToBytes writes it back into a packet obtained from the message's packet
 * factory. Parsing checks the message type and IsFlashInstalled ID in bytes 0 and 1 and reads the
 * flag from byte 2; the same layout is written back, with byte 3 set to zero.
 */
using System;

namespace FenvaVo
{
    public class FlashDetectReplyMessage : Message
    {
         public bool IsFlashPresent { get; protected set; }

        public FlashDetectReplyMessage(bool isFlashPresent)
            : this(isFlashPresent, DefaultPacketFactory)
        {}

        public FlashDetectReplyMessage(byte[] bytes)
            : this(bytes, DefaultPacketFactory)
        {}

        public FlashDetectReplyMessage(bool isFlashPresent, IBasicPacketFactory packetFactory)
            : base(packetFactory)
        {
            IsFlashPresent = isFlashPresent;
        }

        public FlashDetectReplyMessage(byte[] bytes, IBasicPacketFactory packetFactory)
            : base(packetFactory)
        {
            if (bytes[0] != (byte)enMessageType.GUI_Internal || bytes[1] != (byte)enGuiInternalMessageID.IsFlashInstalled)
            {
                throw new ArgumentException("Invalid FlashDetectReplyMessage packet.");
            }
            // Only 0x01 means present; any other value reads as absent.
            IsFlashPresent = bytes[2] == 0x01;
        }

        public override byte[] ToBytes()
        {
            byte[] result = PacketFactory.GetBasicPacket();

            result[0] = (byte)enMessageType.GUI_Internal;
            result[1] = (byte)enGuiInternalMessageID.IsFlashInstalled;
            result[2] = (byte)(IsFlashPresent ? 0x01 : 0x00);
            result[3] = 0x00;

            return result;
        }
    }
}
