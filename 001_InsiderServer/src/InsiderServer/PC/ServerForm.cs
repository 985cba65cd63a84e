/*
 * Hosts the server in a Windows Forms window. It creates the USB interface with the window handle,
 * builds the server, registers it as the log controller, and starts it. Window messages go to the
 * USB interface once construction has finished.
 */
using System;
using System.Windows.Forms;
using InsiderServer.Common;

namespace InsiderServer.PC
{
    public class ServerForm : Form
    {
        private Server _server;
        private UsbInterface _usbInterface;
        private bool _initialised;

        public ServerForm()
        {           
            // The vendor ID is passed as four uppercase hex digits, for example 0x1A2B becomes
            // "1A2B". Reading Handle here creates the window.
            _usbInterface = new UsbInterface(UsbInterfaceConstants.VID.ToString("X4"), Handle);
            _server = new Server(_usbInterface, new PrerequisiteChecker());
            // This must run before the first Log call, because the shared logger is only built
            // once a controller is set.
            EldarelLogger.SetController(_server);
            EldarelLogger.Log("Eldarel Server PC running...");
            _server.Start();
            EldarelLogger.Log(_server.USBConnected.ToString());

            _initialised = true;
        }

        protected override void WndProc(ref Message m)
        {
            // Creating the handle sends window messages before the constructor ends, and at that
            // point _usbInterface may still be null.
            if (_initialised)
            {
                _usbInterface.UsbWndProc(ref m);
            }
            base.WndProc(ref m);
        }
    }
}
