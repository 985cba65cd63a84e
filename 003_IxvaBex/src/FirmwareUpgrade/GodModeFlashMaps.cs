/*
 * Returns the newest IDCore flash map with bits 27 to 30 set, ignoring the version passed in.
 */
using System;

namespace IxvaBex.FirmwareUpgrade
{
    public class GodModeFlashMaps : IFirmwareFlashMaps
    {
        public uint GetFlashMapForVersion(Version currentFirmwareVersion)
        {
            var idCoreVersions = new IDCoreFirmwareFlashMaps();
            var idJungoMap = idCoreVersions.GetFlashMapForLatestVersion();
            return 0x78000000 | idJungoMap;
        }
    }
}
