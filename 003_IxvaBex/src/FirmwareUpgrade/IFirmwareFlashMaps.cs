using System;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Provides flash maps for specific firmware versions.
    /// </summary>
    public interface IFirmwareFlashMaps
    {
        /// <summary>
        /// Gets the flash map to use when communicating with the amp that has the given firmware version.
        /// </summary>
        uint GetFlashMapForVersion(Version currentFirmwareVersion);
    }
}
