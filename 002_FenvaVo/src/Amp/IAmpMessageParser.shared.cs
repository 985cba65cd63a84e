/*
 * Contract for reading a firmware version out of a handshake packet.
 */
using System;

namespace FenvaVo.Amp {
    public interface IAmpMessageParser {
        Version ParseFirmwareHandshake(byte[] message);
    }
}
