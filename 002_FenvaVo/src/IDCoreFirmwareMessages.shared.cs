namespace FenvaVo
{
    /// <summary>
    /// Represents the firmware messages that map to the physical <see cref="enFirmwareMessageID">firmware message layouts</see>
    /// </summary>
    public enum IDCoreFirmwareMessages
    {
        /// <summary>
        /// Values are the bytes sent on the wire as the packet's first byte; renumbering breaks the
        /// amp protocol.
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
