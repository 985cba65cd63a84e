/*
 * Reads the firmware version from a 64-byte handshake packet. Bytes 4, 5 and 6 give major, minor
 * and build.
 */
using System;

namespace FenvaVo.Amp
{
	public class IDBeamAmpMessageParser : IAmpMessageParser
	{
		public Version ParseFirmwareHandshake(byte[] message)
		{
			if (message.Length != MessageConstants.PacketSize)
			{
				throw new ArgumentException("Message was an invalid size for an ID BEAM packet.");
			}

			return new Version(message[4], message[5], message[6]);
		}
	}
}
