/*
 * Holds a 32-bit flash map for each firmware version. GetFlashMapForVersion ORs together the maps
 * of every entry strictly newer than the given version. GetFlashMapForLatestVersion returns the
 * map of the highest version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvaBex.FirmwareUpgrade
{
    public class KennetFirmwareFlashMap
    {
        public System.Version FirmwareVersion { get; set; }
        public uint FlashMap { get; set; }
    }

    public class KennetFirmwareFlashMaps : IFirmwareFlashMaps
    {
        List<KennetFirmwareFlashMap> _maps = new List<KennetFirmwareFlashMap>()
        {
            new KennetFirmwareFlashMap{ FirmwareVersion = new System.Version("0.1.0"), FlashMap = 0},
            new KennetFirmwareFlashMap{ FirmwareVersion = new System.Version("1.0.0"), FlashMap = 0x3b180000},
            new KennetFirmwareFlashMap{ FirmwareVersion = new System.Version("1.2.2"), FlashMap = 0xffff0000}
        };

        public uint GetFlashMapForVersion(System.Version currentFirmwareVersion)
        {
            if (currentFirmwareVersion == null)
                return 0x7800 << 16;

            var newerFlashMaps =
                _maps.Where(x => currentFirmwareVersion < x.FirmwareVersion);

            // The seed of 0 makes an empty set give 0, as for 1.2.2 or later; from 1.0.0 only
            // 1.2.2 is newer, giving 0xffff0000.
            return newerFlashMaps.Select(x => x.FlashMap)
                .Aggregate((uint)0, (x, y) => x | y);
        }

        public uint GetFlashMapForLatestVersion()
        {
            var latestFlashMap = _maps.OrderByDescending(x => x.FirmwareVersion)
                .First();
            return latestFlashMap.FlashMap;
        }
    }
}
