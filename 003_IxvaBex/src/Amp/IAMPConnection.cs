using System;
using System.Collections.Generic;
using FenvaVo;
using FenvaVo.Amp;
using IxvaBex.Amp;
using System.ComponentModel;

namespace IxvaBex.Amp
{

    /// <summary>
    /// Contract for talking to the amp: parameters, settings, patches, tuner, firmware upgrade and
    /// logging, plus change events for each state flag.
    /// </summary>
    public interface IAmpConnection
    {
        event EventHandler AmpConnectedChanged;
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler UsbDataReceived;
        event EventHandler<FlagChangedEventArgs> CurrentlySyncingPatchesChanged;
        event EventHandler<ErrorEventArgs> PatchSyncingErrorOcurred;

        event EventHandler<ErrorEventArgs> FirmwareErrorOcurred;
        event EventHandler<FlagChangedEventArgs> UpgradingFirmwareChanged;
        event EventHandler<ProgressUpdateEventArgs> UpgradingFirmwareProgressChanged;

        event EventHandler<GenericEventArgs<TunerMessage>> TunerMessageReceived;
        event EventHandler<FlagChangedEventArgs> TunerModeChanged;

        /// <summary>
        /// Carries the new patch number as an int.
        /// </summary>
        event EventHandler<GenericEventArgs <int>> CurrentPatchChanged;

        bool IsServerConnected { get; }
        bool AmpConnected { get; set; }
        Version AmpFirmwareVersion { get; }
        FenvaVo.Amp.AmpRange CurrentAmpRange { get; }
        bool CurrentlySyncingPatches { get; set; }
        int CurrentPatch { get; }
        bool UpgradingFirmware { get; }
        bool IsFirmwareUpgradeAvailable { get; }
        string FirmwareSuccessMessage { get; }
        bool IsAdobeFlashInstalled { get; }
        bool TunerMode { get; }

        bool CanStorePatchInAmp(Patch patch, int targetLocation);
        /// <summary>
        /// Text counterpart of CanStorePatchInAmp for the same patch and location.
        /// </summary>
        string CanStorePatchInAmpReason(Patch patch, int targetLocation);
        void GetAmpPatchData(int nTargetPatch);
        int GetParameter(enParameterMessageID enParameterID);
        void RestoreInitialParameterValues();
        void SendAudioControl(enAudioControlMessageID enAudioControlID, int nValue);
        void SendAudioControl(enAudioControlMessageID enStartAudioControlID, byte[] byArrValues);
        void SendDistributorModelSelectMessage(byte byValue);
        void SendParameter(enParameterMessageID enParameterID, int nValue);
        void SendParameters(enParameterMessageID enStartParameterID, List<byte> lstValues);
        void SendParameters(Patch patch);
        void SendRecallPatchCommand(int nPatchNum);
        void SendSetting(enSettingsMessageID enSettingID, int nValue);
        void SendSetting(enSettingsMessageID enStartSettingID, byte[] byArrValues);
        void SendStartFirmwareUpdateCommand();
        void SendStartupHandshakeUntilSuccessful();
        void SendTunerMessage(enTunerMessageID enTunerID, int nValue);
        void SendPacket(byte[] packet);
        void SetParameter(Patch patch);
        void StopSyncingPatches();
        void StorePatchInAmp(Patch patch, int nTargetLocation);
        void StartSyncingPatches();
        void SendLogMessage(string message);
        /// <summary>
        /// Sends a firmware update command to the amp.
        /// </summary>
        /// <param name="enCommand">Command, some are specified in <see cref="enFirmwareMessageID"/>.</param>
        /// <param name="firmwareMessageDelay">The delay, 0 means send before USB stack, 1 = wait for interrupt, n = no.millis * 50.</param>
        void SendFirmwareUpdateCommand(enFirmwareMessageID enCommand, byte firmwareMessageDelay);
        /// <summary>
        /// Sends firmware update data to the amp.
        /// </summary>
        /// <param name="enDataType">The datatype, should be one of: HEADER, DATA, FOOTER.</param>
        /// <param name="byArrData">The data, up to 58 bytes at a time</param>
        /// <param name="bRandomiseEmptyBytes">True if empty bytes (that is, of length up to 50/58) should be randomised</param>
        void SendFirmwareUpdateData(enFirmwareMessageID enDataType, byte[] byArrData, bool bRandomiseEmptyBytes = true);
    }

    /// <summary>
    /// Twelve notes in semitone order starting at E, so A = 6 is five semitones above E = 1. 0 is
    /// reserved for no note.
    /// </summary>
    public enum enClosestNotes
    {
        NO_NOTE = 0,
        E = 1,
        F = 2,
        F_SHARP = 3,
        G = 4,
        G_SHARP = 5,
        A = 6,
        A_SHARP = 7,
        B = 8,
        C = 9,
        C_SHARP = 10,
        D = 11,
        D_SHARP = 12
    }
}
