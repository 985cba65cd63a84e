// Start of the stand-in amplifier: puts a StandInAmpDevice into a HidSharp device list, hands the
// list to the helper's UsbInterface and runs the helper's own Main. Lines "plug" and "unplug" on
// standard input connect and disconnect the amp.
using System;
using System.Threading;
using HidSharp;
using InsiderServer.PC;

namespace StandInAmp
{
    static class Program
    {
        private static bool s_bPlugged = true;

        [STAThread]
        static void Main(string[] args)
        {
            // ID:Core (0x10) unless another range ID is given, e.g. 0x30 for Kennet.
            int productID = args.Length > 0 ? Convert.ToInt32(args[0], 16) : 0x10;

            var amp = new FilteredDeviceList();
            amp.Add(new StandInAmpDevice(productID));
            var devices = new FilteredDeviceList();
            devices.Add(amp, device => s_bPlugged);
            UsbInterface.Devices = devices;

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == "plug" || line == "unplug")
                    {
                        s_bPlugged = line == "plug";
                        amp.RaiseChanged();
                        Console.WriteLine(line + "ged");
                    }
                }
            }) { IsBackground = true }.Start();

            typeof(UsbInterface).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
