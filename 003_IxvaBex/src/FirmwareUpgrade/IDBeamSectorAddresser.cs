namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// The ID:Core BEAM flash, laid out as the ID:Core's (same message set and parser): 32 sectors
    /// of 64 KiB from 0x14000000, sector 8 holding the upgrade-in-progress flag.
    /// </summary>
    public class IDBeamSectorAddresser : IDCoreSectorAddresser
    {
    }
}
