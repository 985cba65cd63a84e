/*
 * Computes flash addresses for numbered sectors from a fixed base address and sector size. It also
 * supplies a god-mode flash map, which takes the latest-version map from KennetFirmwareFlashMaps
 * and sets extra high bits in it, whatever version is passed in.
 */
using System;

namespace IxvaBex.FirmwareUpgrade
{
    public class KennetSectorAddresser
    {
        public static int GetAddressOfSector(int sectorNumber)
        {
            if (sectorNumber > SectorCount)
                throw new ArgumentOutOfRangeException("sectorNumber");

            // Example: sector 3 gives 0x14000000 + 3 * 0x10000 = 0x14030000.
            return BaseFlashAddress + (sectorNumber * SectorSizeInBytes);
        }

        public static int SectorCount
        {
            get
            {
                return 32;
            }
        }

        public static int SectorSizeInBytes
        {
            get
            {
                return 0x10000;
            }
        }

        public static int BaseFlashAddress
        {
            get
            {
                return 0x14000000;
            }
        }
    }

    public class KennetGodModeFlashMaps : IFirmwareFlashMaps
    {
        public UInt32 GetFlashMapForVersion(Version currentFirmwareVersion)
        {
            KennetFirmwareFlashMaps mapHandler = new KennetFirmwareFlashMaps();
            UInt32 godModeFlashMap = mapHandler.GetFlashMapForLatestVersion();
            // The passed-in version is not read.
            godModeFlashMap |= 0x78000000;

            return godModeFlashMap;
        }
    }
}
