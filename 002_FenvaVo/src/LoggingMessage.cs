/*
 * Carries a UTF-8 log text inside a GUI-internal packet. Bytes 0 and 1 hold the type and
 * LogMessage ID, bytes 2 and 3 hold a ushort byte count, and the text starts at byte 4. Parsing
 * reads that layout back, and ToBytes writes it, enlarging the packet beyond the standard size
 * when the text needs more room.
 */
using System;
using System.Linq;
using System.Text;
using FenvaVo;

namespace FenvaVo
{
    public class LoggingMessage : Message
    {
        public string Message { get; private set; }

        public LoggingMessage(string message)
            : this(message, DefaultPacketFactory)
        {
        }

        public LoggingMessage(byte[] bytes)
            : this(bytes, DefaultPacketFactory)
        {
        }

        public LoggingMessage(string message, IBasicPacketFactory packetFactory)
            : base(packetFactory)
        {
            this.Message = message;
        }

        public LoggingMessage(byte[] bytes, IBasicPacketFactory packetFactory)
            : base(packetFactory)
        {
            if (bytes[0] != (byte)enMessageType.GUI_Internal || bytes[1] != (byte)enGuiInternalMessageID.LogMessage)
            {
                throw new ArgumentException("Not a valid Log Message packet.");
            }

            // Bytes 2 and 3: length of log chunk, followed by the UTF-8 data from byte 4
            //
            ushort length = BitConverter.ToUInt16(bytes, 2);
            // The count is read by BitConverter in machine byte order; a count that runs past the
            // end of the array makes GetString throw.
            this.Message = Encoding.UTF8.GetString(bytes, 4, length);
        }

        public override byte[] ToBytes()
        {
            byte[] messageBytes = Encoding.UTF8.GetBytes(this.Message);

            if (messageBytes.Length > 0xffff)
            {
                // Caps the text at 65535 bytes, the largest count the two-byte field can hold.
                messageBytes = messageBytes.Take(0xffff).ToArray();
            }

            // Example: a 10-byte text fits in a standard packet, while a 100-byte text needs 104
            // bytes, which becomes the packet size.
            int basicPacketSize = Math.Max(MessageConstants.PacketSize, messageBytes.Length + 4);
            byte[] result = this.PacketFactory.GetBasicPacket((ushort)basicPacketSize);

            result[0] = (byte)enMessageType.GUI_Internal;
            result[1] = (byte)enGuiInternalMessageID.LogMessage;

            BitConverter.GetBytes((ushort)messageBytes.Length).CopyTo(result, 2);

            messageBytes.CopyTo(result, 4);

            return result;
        }
    }
}
