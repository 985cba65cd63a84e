/*
 * Builds the fixed-size packets of a firmware-update exchange: start, boot-info read with a delay,
 * programming info for an image, file chunks, verify, commit and reboot. Each public method lays
 * out a command byte, three zero bytes and any payload, then passes that array to
 * GetFirmwarePacketForValues. That method copies the array into a blank packet from
 * GetBasicPacket, writes a length byte at offset 3, and writes a CRC of everything after the
 * header into offsets 1 and 2, high byte first. The builder keeps no state between calls;
 * GetBasicPacket is the only hook a subclass overrides to change the filler bytes.
 */
using System;
using System.IO;
using System.Linq;
using FenvaVo.Utilities;

namespace FenvaVo.Amp
{
    public class IDCoreAmpMessageBuilder
    {
        public byte[] BuildStartFirmwareUpgradePacket()
        {
            byte[] values = new byte[]
            {
                (byte)IDCoreFirmwareMessages.StartSoftwareUpdate,
                0x00,
                0x00,
                0x00
            };

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildReadBootInfoPacket(TimeSpan firmwareDelay)
        {
            // The delay travels as one byte of whole milliseconds: 100 ms becomes 100, the cast
            // drops any fraction, and anything above 255 throws.
            if (firmwareDelay.TotalMilliseconds > 255)
            {
                throw new ArgumentOutOfRangeException("Maximum firmware delay is 255 ms.");
            }

            byte[] values = new byte[]
            {
                (byte)IDCoreFirmwareMessages.ReadBootInfo,
                0x00,
                0x00,
                0x00,
                (byte)firmwareDelay.TotalMilliseconds
            };

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildProgrammingInfoPacket(int targetFlashAddress, byte[] data)
        {
            // The CRC and length describe the whole image, not one chunk; the image bytes
            // themselves go out later through BuildFileChunkPacket.
            ushort crc = Crc.Calculate(data, data.Length);

            return this.BuildProgrammingInfoPacketCore(targetFlashAddress, data.Length, crc);    
        }

        public byte[] BuildProgrammingInfoPacket(int targetFlashAddress, Stream data)
        {
            // The stream must support Length, which is read before the CRC pass over the data.
            int dataLength = (int)data.Length;

            ushort crc = Crc.Calculate(data, dataLength);

            return this.BuildProgrammingInfoPacketCore(targetFlashAddress, dataLength, crc);
        }

        public byte[] BuildFileChunkPacket(byte[] bytes)
        {
            // A chunk of exactly MaximumSinglePacketDataSize bytes is accepted; only a larger one
            // throws.
            if (bytes.Count() > MessageConstants.MaximumSinglePacketDataSize)
            {
                string message = string.Format("Chunk size must be less than {0} bytes", MessageConstants.MaximumSinglePacketDataSize);
                throw new ArgumentOutOfRangeException(message);
            }

            byte[] values = ByteArray.Build
            (
                (byte)IDCoreFirmwareMessages.SendFileChunk,
                (byte)0x00,
                (byte)0x00,
                (byte)0x00,
                bytes
            );

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildVerifyDataPacket()
        {
            byte[] values = new byte[]
            {
                (byte)IDCoreFirmwareMessages.VerifySentData,
                0x00,
                0x00,
                0x00
            };

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildCommitDataPacket()
        {
            byte[] values = new byte[]
            {
                (byte)IDCoreFirmwareMessages.CommitData,
                0x00, 
                0x00,
                0x00
            };

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildRebootPacket()
        {
            byte[] values = new byte[]
            {
                (byte)IDCoreFirmwareMessages.Reboot,
                0x00, 
                0x00,
                0x00
            };

            return this.GetFirmwarePacketForValues(values);
        }

        private byte[] BuildProgrammingInfoPacketCore(int targetFlashAddress, int dataLength, ushort crc)
        {
            byte[] crcBytes = crc.GetBytes();
            byte[] dataLengthBytes = dataLength.GetBytes();

            byte[] packet = BuildProgrammingInfoPacketCore(targetFlashAddress, dataLengthBytes, crcBytes);            

            return this.GetFirmwarePacketForValues(packet);
        }

        /// <summary>
        /// Returns the unframed 24-byte body: command plus three zeros (4), flash address (4), CRC
        /// (2), two single bytes, then three 4-byte ints, the middle one being the image length.
        /// </summary>
        private static byte[] BuildProgrammingInfoPacketCore(int targetFlashAddress, byte[] dataLengthBytes, byte[] crcBytes)
        {
            // The int and ushort fields come from BitConverter and so follow the machine's byte
            // order, unlike the header CRC, which is written high byte first.
            byte[] values = ByteArray.Build
            (
                (byte)IDCoreFirmwareMessages.SendProgrammingInfo,
                (byte)0x00, 
                (byte)0x00,
                (byte)0x00, 
                targetFlashAddress.GetBytes(), 
                crcBytes, 
                (byte)0x02, 
                (byte)0x01, 
                (1).GetBytes(), 
                dataLengthBytes, 
                (0).GetBytes()
            );

            return values;
        }

        private byte[] GetFirmwarePacketForValues(byte[] values)
        {
            byte[] array = this.GetBasicPacket();

            FillPacket(array, values);
            this.SetLengthField(array, values);
            // Runs last so that the CRC covers the final content, including whatever filler
            // GetBasicPacket left after the values.
            AssignCrcToPacketHeader(array);

            return array;
        }

        /// <summary>
        /// The default packet is zero-filled; because the header CRC spans the padding, a different
        /// filler changes the CRC too.
        /// </summary>
        protected virtual byte[] GetBasicPacket()
        {
            return new byte[MessageConstants.PacketSize]; //hid packets are length 64
        }

        private static void FillPacket(byte[] array, byte[] values)
        {
            // Values longer than the packet make BlockCopy throw ArgumentException.
            Buffer.BlockCopy(values, 0, array, 0, values.Count());
        }

        private void SetLengthField(byte[] array, byte[] values)
        {
            // Example: a 10-byte chunk gives 14 values (command, three zeros, data), so this field
            // holds 14 minus HeaderSize; the cast keeps only the low byte.
            array[3] = (byte)(values.Length - MessageConstants.HeaderSize);
        }

        private static void AssignCrcToPacketHeader(byte[] array)
        {
            // Every byte after the header, padding included, goes into the CRC.
            byte[] dataToCal = array.Skip(MessageConstants.HeaderSize).ToArray();
            ushort crc = Crc.Calculate(dataToCal, dataToCal.Length);

            array[1] = (byte)((crc >> 8) & 0xff);
            array[2] = (byte)(crc & 0xff);
        }
    }
}
