/*
 * Holds one shared integer constant for the USB layer.
 */
using FenvaVo;

namespace InsiderServer.Common
{
    public static class UsbInterfaceConstants
    {
        public const int VID = 0x27D4;
    }
}
