/*
 * Plain data holder pairing a firmware version with a flash map value.
 */
using System;

namespace IxvaBex.FirmwareUpgrade
{
    public class IDCoreFirmwareFlashMap
    {
        public Version FirmwareVersion { get; set; }
        public uint FlashMap { get; set; }
    }
}
