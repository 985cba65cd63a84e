using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Picks which flash regions to write for an ID:Core BEAM amp, based on the firmware version it
    /// has installed.
    /// </summary>
    public class IDBeamFirmwareFlashMaps : IFirmwareFlashMaps
    {
        public uint GetFlashMapForVersion(Version currentFirmwareVersion)
        {
            // With no known installed version, this fixed map is used instead of the table.
            if (currentFirmwareVersion == null)
                return 0x78000000u;

            // The maps of every release newer than the installed one, OR-ed together.
            var flashMaps = _maps.Where(x => (currentFirmwareVersion < x.FirmwareVersion));
            return flashMaps.Select(x => x.FlashMap).Aggregate(0U, (x, y) => x | y);
        }

        public uint GetFlashMapForLatestVersion()
        {
            var map = _maps.OrderByDescending(x => x.FirmwareVersion).First();
            return map.FlashMap;
        }

        /// <summary>
        /// One entry per release, the newest being IDBeamFirmwarePackage's version. Its map is the
        /// application sectors 1 to 4 (0x78000000) that every range writes when the installed
        /// version is not known.
        /// </summary>
        private List<IDCoreFirmwareFlashMap> _maps = new List<IDCoreFirmwareFlashMap>
        {
            new IDCoreFirmwareFlashMap
            {
                FirmwareVersion = new Version("1.1.1"),
                FlashMap = 0x78000000u
            },
        };
    }
}
