using FenvaVo;
using FenvaVo.Amp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Represents a firmware package embedded in this library that can be sent to an amp.
    /// </summary>
    public interface IFirmwarePackage
    {
        /// <summary>
        /// The version number of this firmware package.
        /// </summary>
        Version PackageVersion { get; }

        /// <summary>
        /// The amp ranges that this firmware package can be sent to.
        /// </summary>
        IEnumerable<AmpRange> SuitableAmpRanges { get; }

        /// <summary>
        /// Indicates whether this package is currently being upgraded.
        /// </summary>
        bool IsUpgradingFirmware { get; }

        /// <summary>
        /// Gets the error if an error occurred during the upgrade process.
        /// </summary>
        Exception Error { get; }

        /// <summary>
        /// Gets the message to present when the message has successfully completed.
        /// </summary>
        string SuccessMessage { get; }

        /// <summary>
        /// Occurs when the firmware has started or finished upgrading.
        /// </summary>
        event EventHandler<FlagChangedEventArgs> IsUpgradingFirmwareChanged;

        /// <summary>
        /// Occurs when the firmware has progressed through the addition of a firmware update message.
        /// </summary>
        event EventHandler<ProgressUpdateEventArgs> ProgressUpdated;

        /// <summary>
        /// Occurs when an error has occurred during upgrade of this package.
        /// </summary>
        event EventHandler ErrorOccurred;

        /// <summary>
        /// Initiates the upgrade of the firmware using the current file data as the source.
        /// </summary>
        Task StartFirmwareUpdateAsync();

        /// <summary>
        /// Provides the package with a response message to parse, including when the amp is ready for the next firmware message.
        /// </summary>
        /// <param name="message">The message to parse.</param>
        Task ParseFirmwareMessage(byte[] message);
    }
}
