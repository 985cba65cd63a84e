/*
 * Returns the newest IDBeam flash map with bits 27 to 30 set, ignoring the version passed in.
 */
using System;

namespace IxvaBex.FirmwareUpgrade
{
    public class IDBeamGodModeFlashMaps : IFirmwareFlashMaps
    {
        public uint GetFlashMapForVersion(Version currentFirmwareVersion)
        {
            var idBeamVersions = new IDBeamFirmwareFlashMaps();
            var jungoMap = idBeamVersions.GetFlashMapForLatestVersion();
            return 0x78000000 | jungoMap;
        }
    }
}
