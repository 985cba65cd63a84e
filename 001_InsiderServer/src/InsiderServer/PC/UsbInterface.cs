using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FenvaVo.Amp;
using HidSharp;
using InsiderServer.Common;

namespace InsiderServer.PC
{
    /// <summary>
    /// The amp on USB HID, through HidSharp: the first device of the vendor whose product ID is an
    /// amp range ID is opened, and its 64-byte reports are read on a background thread.
    /// </summary>
    public class UsbInterface : IUsbInterface
    {
        private const int WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Where devices are looked for; the stand-in amplifier's start sets its own list here.
        /// </summary>
        public static DeviceList Devices { get; set; } = DeviceList.Local;

        private readonly int m_nVendorID;
        private readonly object m_connectionLock = new object();
        private readonly Queue<byte[]> m_messages = new Queue<byte[]>();
        private HidStream m_stream;

        public UsbInterface(string szVendorID, IntPtr hWnd)
        {
            m_nVendorID = int.Parse(szVendorID, NumberStyles.HexNumber);
            ReadEvent = new ManualResetEvent(false);
        }

        public int DevicePid { get; private set; }

        public event EventHandler OnConnect;
        public event EventHandler OnDisconnect;

        public ManualResetEvent ReadEvent { get; private set; }

        public void EstablishConnection()
        {
            Devices.Changed += (sender, e) => CheckConnection();
            CheckConnection();
        }

        /// <summary>
        /// Windows reports devices coming and going with WM_DEVICECHANGE.
        /// </summary>
        public void UsbWndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                CheckConnection();
            }
        }

        public bool QueMessage(byte[] message)
        {
            HidStream stream = m_stream;
            if (stream == null)
            {
                return false;
            }

            // Byte 0 of a report is the report ID, which this device does not use.
            byte[] report = new byte[stream.Device.GetMaxOutputReportLength()];
            Array.Copy(message, 0, report, 1, Math.Min(message.Length, report.Length - 1));
            try
            {
                stream.Write(report);
                return true;
            }
            catch (Exception ex)
            {
                EldarelLogger.Log(ex.ToString());
                return false;
            }
        }

        public byte[][] PopMessages()
        {
            lock (m_messages)
            {
                byte[][] messages = m_messages.ToArray();
                m_messages.Clear();
                ReadEvent.Reset();
                return messages;
            }
        }

        /// <summary>
        /// Opens the amp when it has appeared and closes it when it has gone.
        /// </summary>
        private void CheckConnection()
        {
            lock (m_connectionLock)
            {
                HidDevice device = Devices.GetHidDevices(m_nVendorID)
                    .FirstOrDefault(d => Amps.AmpRanges.Any(range => range.RangeID == d.ProductID));

                if (m_stream != null && (device == null || device.DevicePath != m_stream.Device.DevicePath))
                {
                    Disconnect(m_stream);
                }

                HidStream stream;
                if (m_stream == null && device != null && device.TryOpen(out stream))
                {
                    stream.ReadTimeout = Timeout.Infinite;
                    m_stream = stream;
                    DevicePid = device.ProductID;
                    new Thread(ReadThread) { IsBackground = true }.Start(stream);
                    OnConnect?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void Disconnect(HidStream stream)
        {
            lock (m_connectionLock)
            {
                if (m_stream != stream)
                {
                    return;
                }
                m_stream = null;
                DevicePid = 0;
                stream.Dispose();
                OnDisconnect?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ReadThread(object state)
        {
            HidStream stream = (HidStream)state;
            byte[] report = new byte[stream.Device.GetMaxInputReportLength()];
            try
            {
                while (true)
                {
                    int count = stream.Read(report, 0, report.Length);
                    if (count > 1)
                    {
                        // Byte 0 is the report ID; the message follows it.
                        byte[] message = new byte[count - 1];
                        Array.Copy(report, 1, message, 0, message.Length);
                        lock (m_messages)
                        {
                            m_messages.Enqueue(message);
                            ReadEvent.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The stream was closed, or the device went away while it was being read.
                EldarelLogger.Log(ex.Message);
            }
            Disconnect(stream);
            CheckConnection();
        }
    }
}
