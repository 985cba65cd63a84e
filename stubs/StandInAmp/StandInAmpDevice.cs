// Stand-in amplifier: not the amp. A HidSharp HID device (vendor 0x27D4, an amp range's product
// ID) whose stream hands back each report written to it, so that the helper's own USB code can
// run where no amplifier is plugged in.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using HidSharp;

namespace StandInAmp
{
    public class StandInAmpDevice : HidDevice
    {
        public const int ReportLength = 65;

        private readonly int m_nProductID;

        public StandInAmpDevice(int productID)
        {
            m_nProductID = productID;
        }

        public override int VendorID { get { return 0x27D4; } }
        public override int ProductID { get { return m_nProductID; } }
        public override int ReleaseNumberBcd { get { return 0x0100; } }
        public override string DevicePath { get { return "stand-in-amp:" + m_nProductID.ToString("x4"); } }

        public override string GetFileSystemName() { return DevicePath; }
        public override int GetMaxInputReportLength() { return ReportLength; }
        public override int GetMaxOutputReportLength() { return ReportLength; }
        public override int GetMaxFeatureReportLength() { return 0; }
        public override bool HasImplementationDetail(Guid detail) { return false; }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new EchoStream(this);
        }

        /// <summary>
        /// Every report written is queued and read back; reading blocks until one is there.
        /// </summary>
        private class EchoStream : HidStream
        {
            private readonly BlockingCollection<byte[]> m_reports = new BlockingCollection<byte[]>();
            private readonly CancellationTokenSource m_closed = new CancellationTokenSource();

            public EchoStream(HidDevice device) : base(device)
            {
            }

            public override int ReadTimeout { get; set; }
            public override int WriteTimeout { get; set; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                byte[] report;
                try
                {
                    // ReadTimeout is stored but never used here: Take waits until a report is
                    // written or the stream is disposed, whereas a HidSharp stream throws
                    // TimeoutException once ReadTimeout passes.
                    report = m_reports.Take(m_closed.Token);
                }
                catch (OperationCanceledException)
                {
                    throw new IOException("The stand-in amplifier was closed.");
                }
                int length = Math.Min(count, report.Length);
                Array.Copy(report, 0, buffer, offset, length);
                return length;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                byte[] report = new byte[count];
                Array.Copy(buffer, offset, report, 0, count);
                // Only queues a copy for Read; a real HidSharp stream sends the report to the
                // device.
                m_reports.Add(report);
            }

            public override void GetFeature(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override void SetFeature(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                m_closed.Cancel();
                base.Dispose(disposing);
            }
        }
    }
}
