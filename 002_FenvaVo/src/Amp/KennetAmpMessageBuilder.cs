/*
 * Builds the fixed-size packets for a Kennet firmware update: start, boot-info read, programming
 * info, file chunks, verify, commit and reboot. Every public method writes a
 * KennetFirmwareMessages command byte, three zero bytes and an optional payload, and then hands
 * the array to GetFirmwarePacketForValues. That method places the array at the start of a packet
 * from GetBasicPacket, stores the payload length in byte 3, and stores a CRC of the bytes after
 * the header in bytes 1 and 2, high byte first. No state is kept between calls; subclasses change
 * the padding only by overriding GetBasicPacket.
 */
using System;
using System.IO;
using System.Linq;
using FenvaVo.Utilities;

namespace FenvaVo.Amp
{
    public class KennetAmpMessageBuilder
    {
        public byte[] BuildStartFirmwareUpgradePacket()
        {
            byte[] values = new byte[]
            {
                (byte)KennetFirmwareMessages.StartSoftwareUpdate,
                0x00,
                0x00,
                0x00
            };

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildReadBootInfoPacket(TimeSpan firmwareDelay)
        {
            // The delay goes out as a single byte of milliseconds, so 255 ms is the ceiling; for
            // example 40.7 ms is sent as 40.
            if (firmwareDelay.TotalMilliseconds > 255)
            {
                throw new ArgumentOutOfRangeException("Maximum firmware delay is 255 ms.");
            }

            byte[] values = new byte[]
            {
                (byte)KennetFirmwareMessages.ReadBootInfo,
                0x00,
                0x00,
                0x00,
                (byte)firmwareDelay.TotalMilliseconds
            };

            return this.GetFirmwarePacketForValues(values);
        }

        public byte[] BuildProgrammingInfoPacket(int targetFlashAddress, byte[] data)
        {
            // The CRC and length cover the complete image, which is sent afterwards in chunks.
            ushort crc = Crc.Calculate(data, data.Length);

            return this.BuildProgrammingInfoPacketCore(targetFlashAddress, data.Length, crc);    
        }

        public byte[] BuildProgrammingInfoPacket(int targetFlashAddress, Stream data)
        {
            // The stream has to report its Length; that value is taken before Crc.Calculate reads
            // the data.
            int dataLength = (int)data.Length;

            ushort crc = Crc.Calculate(data, dataLength);

            return this.BuildProgrammingInfoPacketCore(targetFlashAddress, dataLength, crc);
        }

        public byte[] BuildFileChunkPacket(byte[] bytes)
        {
            // The check lets a chunk of exactly MaximumSinglePacketDataSize bytes through and
            // throws only when it is longer.
            if (bytes.Count() > MessageConstants.MaximumSinglePacketDataSize)
            {
                string message = string.Format("Chunk size must be less than {0} bytes", MessageConstants.MaximumSinglePacketDataSize);
                throw new ArgumentOutOfRangeException(message);
            }

            byte[] values = ByteArray.Build
            (
                (byte)KennetFirmwareMessages.SendFileChunk,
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
                (byte)KennetFirmwareMessages.VerifySentData,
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
                (byte)KennetFirmwareMessages.CommitData,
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
                (byte)KennetFirmwareMessages.Reboot,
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
        /// Lays out a 24-byte body: command and three zeros, a 4-byte flash address, a 2-byte CRC,
        /// two single bytes, then three 4-byte ints with the image length in the middle.
        /// </summary>
        private static byte[] BuildProgrammingInfoPacketCore(int targetFlashAddress, byte[] dataLengthBytes, byte[] crcBytes)
        {
            // GetBytes uses BitConverter, so these multi-byte fields use machine byte order, while
            // the header CRC is written high byte first.
            byte[] values = ByteArray.Build
            (
                (byte)KennetFirmwareMessages.SendProgrammingInfo,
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
            // The CRC is assigned after the copy and the length byte so that it reflects the
            // finished packet, padding included.
            AssignCrcToPacketHeader(array);

            return array;
        }

        /// <summary>
        /// The packet is zero-filled here; since the padding is part of the CRC input, another
        /// filler yields another CRC.
        /// </summary>
        protected virtual byte[] GetBasicPacket()
        {
            return new byte[MessageConstants.PacketSize]; //hid packets are length 64
        }

        private static void FillPacket(byte[] array, byte[] values)
        {
            // BlockCopy throws ArgumentException when values is longer than the packet.
            Buffer.BlockCopy(values, 0, array, 0, values.Count());
        }

        private void SetLengthField(byte[] array, byte[] values)
        {
            // For a 20-byte chunk, values has 24 bytes, so the field holds 24 minus HeaderSize,
            // truncated to one byte.
            array[3] = (byte)(values.Length - MessageConstants.HeaderSize);
        }

        private static void AssignCrcToPacketHeader(byte[] array)
        {
            // The CRC input is the whole packet from HeaderSize to the end, including unused
            // bytes.
            byte[] dataToCal = array.Skip(MessageConstants.HeaderSize).ToArray();
            ushort crc = Crc.Calculate(dataToCal, dataToCal.Length);

            array[1] = (byte)((crc >> 8) & 0xff);
            array[2] = (byte)(crc & 0xff);
        }
    }
}
