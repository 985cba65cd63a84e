namespace FenvaVo
{
    /// <summary>
    /// Represents the firmware messages that map to the physical <see cref="enFirmwareMessageID">firmware message layouts</see>
    /// </summary>
    public enum KennetFirmwareMessages
    {
        /// <summary>
        /// Values are wire message IDs and must match the amp firmware.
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
    }
}
