/*
 * Turns a sector number into its flash byte address by offsetting from BaseFlashAddress in steps
 * of SectorSizeInBytes; the three properties give the fixed values that calculation uses.
 */
using System;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// The ID:Core flash: 32 sectors of 64 KiB from 0x14000000, as the library's SectorChunker
    /// writes them.
    /// </summary>
    public class IDCoreSectorAddresser
    {
        public static int GetAddressOfSector(int sectorNumber)
        {
            if (sectorNumber > SectorCount)
                throw new ArgumentOutOfRangeException("sectorNumber");

            // Sectors lie end to end from the base, so sector 3 starts at 0x14000000 + 3 * 0x10000
            // = 0x14030000.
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
}
