/*
 * Computes a flash map value for an upgrade from a given firmware version by ORing together the
 * maps of every listed version newer than it. A null version gets a fixed map, and a separate
 * method reports the map of the newest listed version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvaBex.FirmwareUpgrade
{
    public class IDCoreFirmwareFlashMaps : IFirmwareFlashMaps
    {
        public uint GetFlashMapForVersion(Version currentFirmwareVersion)
        {
            if (currentFirmwareVersion == null)
                return 0x78000000u;

            // Only strictly newer versions count, and their maps are ORed starting from 0. From
            // 1.1.0 this takes 1.1.1, 1.1.2, 1.2.0 and 1.2.1, giving 0x78000000 | 0xF8000000 |
            // 0x38000000 = 0xF8000000. From 1.2.1 or later nothing matches and the result is 0.
            var flashMaps = _maps.Where(x => (currentFirmwareVersion < x.FirmwareVersion));
            return flashMaps.Select(x => x.FlashMap).Aggregate(0U, (x, y) => x | y);
        }


        public uint GetFlashMapForLatestVersion()
        {
            // Picks the entry with the highest version, 1.2.1, whose map is 0x38000000; the order
            // of the list does not matter.
            var map = _maps.OrderByDescending(x => x.FirmwareVersion).First();
            return map.FlashMap;
        }

        private List<IDCoreFirmwareFlashMap> _maps = new List<IDCoreFirmwareFlashMap>
        {
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.0.0"),
                FlashMap = 0xF8000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.0.1"),
                FlashMap = 0x30000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.0.2"),
                FlashMap = 0x38000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.1.0"),
                FlashMap = 0x38000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.1.1"),
                FlashMap = 0x78000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.1.2"),
                FlashMap = 0xF8000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.2.0"),
                FlashMap = 0x38000000u
            },
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.2.1"),
                FlashMap = 0x38000000u
            },
        };
    }
}
