namespace FenvaVo
{
    /// <summary>
    /// Represents the firmware messages that map to the physical <see cref="enFirmwareMessageID">firmware message layouts</see>
    /// </summary>
    public enum GLEMFirmwareMessages
    {
        /// <summary>
        /// Same codes as IDCoreFirmwareMessages plus the two Bluetooth entries; values are wire
        /// bytes and must not change.
        /// </summary>
        StartSoftwareUpdate = 4,
        ReadBootInfo = 129,
        SendProgrammingInfo = 130,
        CommitData = 131,
        SendFileChunk = 133,
        VerifySentData = 134,
        WriteSector = 135,
        WriteMirrorSectors = 136,
        BootLoader = 137,
        Reboot = 159,
        WipeSector = 160,
        WipeFlash = 161,
        SendKeyPress = 163,
        /// <summary>
        /// The message ID byte used by BuildTriggerBluetoothUpgradePacket.
        /// </summary>
        TriggerBluetoothUpgrade = 164,
        BluetoothUpgradeProgress = 165,
    }
}
