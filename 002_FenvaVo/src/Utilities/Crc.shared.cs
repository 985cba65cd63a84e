/*
 * Computes a 16-bit CRC that starts at zero. Each byte goes through a 16-entry table as two 4-bit
 * halves, high half first. Both overloads feed the shared core through a byte-returning delegate.
 * The stream overload rewinds to the start when done.
 */
using System;
using System.IO;

namespace FenvaVo.Utilities
{
	public static class Crc
	{
		public static ushort Calculate(byte[] data, int dataLength)
		{
			var index = 0;
			// The closure advances index on each call, so only the first dataLength bytes of the
			// array are covered.
			return CalculateCore(dataLength, () => data[index++]);
		}

		public static ushort Calculate(Stream data, int dataLength)
		{
			var crc = CalculateCore(dataLength, () => (byte)data.ReadByte());

			data.Seek(0, SeekOrigin.Begin);

			return crc;
		}

		private static ushort[] _crcTable = new ushort[] { 0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7, 0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef };

		private static ushort CalculateCore(int dataLength, Func<byte> getNext)
		{
			var r = 0;
			ushort crc = 0x0000;
			while (dataLength-- != 0)
			{
				var byteToCrc = getNext();
				r = ((crc >> 12) ^ ((byteToCrc >> 4) & 0x0f));
				crc = Convert.ToUInt16(_crcTable[(ushort)(r & 0x0f)] ^ (ushort)(crc << 4));
				r = ((crc >> 12) ^ ((byteToCrc >> 0) & 0x0f));
				crc = Convert.ToUInt16(_crcTable[(ushort)(r & 0x0f)] ^ (ushort)(crc << 4));
			}

			return crc;
		}
	}
}
