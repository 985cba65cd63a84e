/*
 * Builds fixed-size firmware-update packets. Each public method fills a values array whose first
 * four bytes form the header: message ID, two CRC bytes and a fourth byte. The payload follows.
 * GetFirmwarePacketForValues copies the values into a packet from GetBasicPacket and writes the
 * payload length into header byte 3. It then computes the CRC over the packet from byte 4 onward
 * and stores it in header bytes 1 and 2.
 */
using FenvaVo.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace FenvaVo.Amp
{
	public class IDBeamAmpMessageBuilder
	{
		public byte[] BuildStartFirmwareUpgradePacket()
		{
			var values = new byte[]
			{
			(byte) IDCoreFirmwareMessages.StartSoftwareUpdate, // Firmware update message ID
			0x00, // CRC MSB
			0x00, // CRC LSB
			0x00 // Reserved
			};

			return GetFirmwarePacketForValues(values);
		}

		public byte[] BuildReadBootInfoPacket(TimeSpan firmwareDelay)
		{
			// The delay is sent as one byte, so only 0 to 255 ms fits; a fraction of a millisecond
			// is dropped by the byte cast.
			if (firmwareDelay.TotalMilliseconds > byte.MaxValue) throw new ArgumentOutOfRangeException("Maximum firmware delay is 255 ms.");

			var values = new byte[]
			{
			(byte) IDCoreFirmwareMessages.ReadBootInfo, // Firmware update message ID
			0x00, // CRC MSB
			0x00, // CRC LSB
			0x00, // Nothing
			0x00 // Firmware delay in MS
			};

			values[4] = (byte)firmwareDelay.TotalMilliseconds;

			return GetFirmwarePacketForValues(values);
		}

		public byte[] BuildProgrammingInfoPacket(int targetFlashAddress, byte[] data)
		{
			
			ushort crc = Crc.Calculate(data, data.Length);
			return BuildProgrammingInfoPacketCore(targetFlashAddress, data.Length, crc);
		}

		/// <summary>
		/// Crc.Calculate rewinds the stream to the start after reading, so the same stream can then
		/// be sent in chunks from offset zero.
		/// </summary>
		public byte[] BuildProgrammingInfoPacket(int targetFlashAddress, Stream data)
		{
			var length = (int) data.Length;
			var crc = Crc.Calculate(data, length);

			return BuildProgrammingInfoPacketCore(targetFlashAddress, length, crc);
		}

		public byte[] BuildFileChunkPacket(byte[] bytes)
		{
			// 60 bytes is the limit: with the 4-byte header it exactly fills a 64-byte packet.
			if (bytes.Count() > MessageConstants.MaximumSinglePacketDataSize)
			{
				var message = $"Chunk size must be less than {MessageConstants.MaximumSinglePacketDataSize} bytes";
				throw new ArgumentOutOfRangeException(message);
			}

			var values = ByteArray.Build(
				(byte)IDCoreFirmwareMessages.SendFileChunk, // Firmware update message ID
				0x00, // CRC MSB
				0x00, // CRC LSB
				0x00, // Nothing
				bytes);

			return GetFirmwarePacketForValues(values);
		}

		public byte[] BuildVerifyDataPacket()
		{
			var values = new byte[]
			{
			(byte) IDCoreFirmwareMessages.VerifySentData, // Firmware update message ID
			0x00, // CRC MSB
			0x00, // CRC LSB
			0x00 // Reserved
			};

			return GetFirmwarePacketForValues(values);
		}

		public byte[] BuildCommitDataPacket()
		{
			var values = new byte[]
			{
			(byte) IDCoreFirmwareMessages.CommitData, // Firmware update message ID
			0x00, // CRC MSB
			0x00, // CRC LSB
			0x00 // Reserved
			};

			return GetFirmwarePacketForValues(values);
		}

		public byte[] BuildRebootPacket()
		{
			var values = new byte[]
			{
			(byte) IDCoreFirmwareMessages.Reboot, // Firmware update message ID
			0x00, // CRC MSB
			0x00, // CRC LSB
			0x00 // Reserved
			};

			return GetFirmwarePacketForValues(values);
		}

		public byte[] BuildTriggerBluetoothUpgradePacket()
		{
			var values = new byte[]
			{
			(byte) GLEMFirmwareMessages.TriggerBluetoothUpgrade, // Firmware update message ID
			0x00, // CRC MSB
			0x00, // CRC LSB
			0x00 // Reserved
			};

			return GetFirmwarePacketForValues(values);
		}

		/// <summary>
		/// Converts the CRC and length to bytes, delegates to the static overload for the layout,
		/// then frames the result like every other packet.
		/// </summary>
		private byte[] BuildProgrammingInfoPacketCore(int targetFlashAddress, int dataLength, ushort crc)
		{
			var crcBytes = crc.GetBytes();
			var dataLengthBytes = dataLength.GetBytes();
			var values = BuildProgrammingInfoPacketCore(targetFlashAddress, dataLengthBytes, crcBytes);

			return GetFirmwarePacketForValues(values);
		}

		/// <summary>
		/// The layout is: 4 header bytes, target address, data CRC, the two fixed bytes, then 1,
		/// the data length and 0 as converted by GetBytes.
		/// </summary>
		private static byte[] BuildProgrammingInfoPacketCore(int targetFlashAddress, byte[] dataLengthBytes, byte[] crcBytes)
		{
			var values = ByteArray.Build(
				(byte) IDCoreFirmwareMessages.SendProgrammingInfo,
				0x00,
				0x00,
				0x00,
				targetFlashAddress.GetBytes(),
				crcBytes,
				0x02, // Bootloader YMODEM
				0x01, // HeaderPageCount
				1.GetBytes(),
				dataLengthBytes,
				0.GetBytes());

			return values;
		}

		/// <summary>
		/// Filling must come before the CRC, because the CRC is computed from the bytes already in
		/// the packet.
		/// </summary>
		private byte[] GetFirmwarePacketForValues(byte[] values)
		{
			var array = GetBasicPacket();

			FillPacket(array, values);
			SetLengthField(array, values);
			AssignCrcToPacketHeader(array);

			return array;
		}

		/// <summary>
		/// Gives a zeroed packet, so unused bytes after the payload are zero unless a subclass
		/// supplies other padding.
		/// </summary>
		protected virtual byte[] GetBasicPacket()
		{
			return new byte[MessageConstants.PacketSize];
		}

		private static void FillPacket(byte[] array, byte[] values)
		{
			Buffer.BlockCopy(values, 0, array, 0, values.Count());
		}

		private void SetLengthField(byte[] array, byte[] values)
		{
			// Overwrites the header byte labelled reserved or nothing with the payload length. For
			// example, ReadBootInfo's 5 values give 1, the 4-value commands give 0, and a 60-byte
			// chunk gives 60.
			array[3] = (byte)(values.Length - 4);
		}

		private static void AssignCrcToPacketHeader(byte[] array)
		{
			// The CRC covers all 60 bytes after the header, padding included, so it stays correct
			// whatever GetBasicPacket put there. The high byte goes to index 1 and the low byte to
			// index 2.
			var val = array.Skip(4).ToArray();

			var crc = Crc.Calculate(val, val.Length);

			array[1] = (byte)((crc >> 8) & 0xFF);
			array[2] = (byte)(crc & 0xFF);
		}
	}
}
