using FenvaVo.Amp;
using System;
using System.Collections.Generic;


namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Provides an interface to the library of firmware packages embedded in this application.
    /// </summary>
    public interface IFirmwareLibrary
    {
        /// <summary>
        /// Gets the packages available in this library, sorted by version number, descending.
        /// </summary>
        IEnumerable<IFirmwarePackage> Packages { get; }

        /// <summary>
        /// Gets the most advanced package that the given amp range can accept.
        /// </summary>
        IFirmwarePackage GetPackageForAmp(AmpRange amp);

        /// <summary>
        /// Indicates whether the given amp range has a firmware upgrade available.
        /// </summary>
        bool IsUpgradeAvailable(AmpRange amp, Version currentVersion);
    }
}
