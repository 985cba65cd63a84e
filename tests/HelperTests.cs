using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenvaVo;
using HidSharp;
using InsiderServer.Common;
using InsiderServer.PC;
using StandInAmp;
using Xunit;

namespace InsiderServer.Tests
{
    /// <summary>
    /// The helper as ServerForm joins it (Server, UsbInterface, PrerequisiteChecker, EldarelLogger),
    /// with the stand-in amplifier in the device list, on the real loopback port.
    /// </summary>
    public class HelperFixture
    {
        private readonly FilteredDeviceList m_amp = new FilteredDeviceList();
        /// <summary>
        /// The filter lambda reads this field each time the list is evaluated, so changing it
        /// changes which devices the helper sees.
        /// </summary>
        private bool m_bPlugged = true;

        public HelperFixture()
        {
            m_amp.Add(new StandInAmpDevice(0x10));
            var devices = new FilteredDeviceList();
            devices.Add(m_amp, device => m_bPlugged);
            // Set before the UsbInterface is constructed so the helper enumerates this list rather
            // than real hardware.
            UsbInterface.Devices = devices;

            var server = new Server(new UsbInterface("27D4", IntPtr.Zero), new PrerequisiteChecker());
            EldarelLogger.SetController(server);
            server.Start();
        }

        public void Plug(bool plugged)
        {
            m_bPlugged = plugged;
            // The flag has to be set before raising Changed, or listeners would re-enumerate and
            // still see the old state.
            m_amp.RaiseChanged();
        }
    }

    public class HelperTests : IClassFixture<HelperFixture>
    {
        private readonly HelperFixture m_helper;

        public HelperTests(HelperFixture helper)
        {
            m_helper = helper;
        }

        private class Client : IDisposable
        {
            private readonly TcpClient m_tcp = new TcpClient();

            public Client()
            {
                m_tcp.Connect("127.0.0.1", 4530);
                // A read that gets nothing within 5 s throws instead of hanging the test run.
                m_tcp.ReceiveTimeout = 5000;
            }

            public void Send(byte[] packet)
            {
                m_tcp.GetStream().Write(packet, 0, packet.Length);
            }

            public byte[] Receive()
            {
                var packet = new byte[64];
                // TCP may deliver a packet in several reads, so reading repeats until all 64 bytes
                // have arrived.
                for (int read = 0; read < packet.Length;)
                {
                    int count = m_tcp.GetStream().Read(packet, read, packet.Length - read);
                    // Read returns 0 only when the peer has closed the stream.
                    Assert.True(count > 0, "the helper closed the connection");
                    read += count;
                }
                return packet;
            }

            /// <summary>
            /// The Flash check is answered in turn, so its reply shows that every packet sent
            /// before it has been handled.
            /// </summary>
            public bool IsFlashInstalled()
            {
                Send(new FlashDetectRequestMessage().ToBytes());
                return new FlashDetectReplyMessage(Receive()).IsFlashPresent;
            }

            public void Dispose()
            {
                m_tcp.Close();
            }
        }

        private static byte[] Packet(params byte[] header)
        {
            var packet = new byte[64];
            // Random filler makes an echo comparison prove that all 64 bytes were carried, not
            // just the header.
            new Random().NextBytes(packet);
            header.CopyTo(packet, 0);
            return packet;
        }

        private static void AssertState(byte[] packet, bool connected)
        {
            // A state packet starts 0x05 0x00; byte 4 is 1 when connected, and then bytes 5–8 hold
            // the product ID, which must be the fixture's 0x10.
            Assert.Equal(new byte[] { 0x05, 0x00 }, new[] { packet[0], packet[1] });
            Assert.Equal(connected ? 1 : 0, packet[4]);
            if (connected)
            {
                Assert.Equal(0x10, BitConverter.ToInt32(packet, 5));
            }
        }

        [Fact]
        public void ClientIsToldTheAmpStateOnConnect()
        {
            using (var client = new Client())
            {
                AssertState(client.Receive(), true);
            }
        }

        [Fact]
        public void UnpluggingAndPluggingTheAmpIsReported()
        {
            using (var client = new Client())
            {
                // Discards the state packet sent on connect.
                client.Receive();
                // Unplugging yields a disconnected state packet; plugging back in restores the
                // shared amp for the other tests.
                m_helper.Plug(false);
                AssertState(client.Receive(), false);
                m_helper.Plug(true);
                AssertState(client.Receive(), true);
            }
        }

        [Fact]
        public void PacketReachesTheAmpAndItsAnswerTheClient()
        {
            using (var client = new Client())
            {
                client.Receive();
                byte[] packet = Packet(0x03, 0x02, 0x40, 0x01);
                client.Send(packet);
                Assert.Equal(packet, client.Receive());
            }
        }

        [Fact]
        public void PacketArrivingInPiecesReachesTheAmpWhole()
        {
            using (var client = new Client())
            {
                client.Receive();
                byte[] packet = Packet(0x02, 0x01, 0x05, 0x00);
                // The packet is sent as 30 and then 34 bytes, with a pause between them, so the
                // helper sees two separate arrivals.
                client.Send(packet.Take(30).ToArray());
                Thread.Sleep(200);
                client.Send(packet.Skip(30).ToArray());
                Assert.Equal(packet, client.Receive());
            }
        }

        [Fact]
        public void LoggingSwitchesTheLogFileAndWritesShortAndLongLines()
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EldarelINSIDER.log");
            // 150 filler characters push the line well past the length of the short one, so both
            // short and long handling are covered.
            string longLine = "long " + new string('x', 150) + " end";
            using (var client = new Client())
            {
                client.Receive();
                // Header 0x05 0x03 with 0x01 switches logging on; with 0x00 it switches logging
                // off.
                client.Send(Packet(0x05, 0x03, 0x01));
                client.Send(new LoggingMessage("short line").ToBytes());
                client.Send(new LoggingMessage(longLine).ToBytes());
                client.Send(Packet(0x05, 0x03, 0x00));
                client.Send(new LoggingMessage("after off").ToBytes());
                // Waits for the Flash reply so that every logging packet has been handled before
                // the file is read.
                client.IsFlashInstalled();
            }

            string log = File.ReadAllText(logPath);
            Assert.Contains("Internal: short line" + Environment.NewLine, log);
            Assert.Contains("Internal: " + longLine + Environment.NewLine, log);
            // The message sent after logging was switched off must not appear.
            Assert.DoesNotContain("after off", log);

            // Switched on again, the log starts afresh.
            using (var client = new Client())
            {
                client.Receive();
                client.Send(Packet(0x05, 0x03, 0x01));
                client.Send(new LoggingMessage("on again").ToBytes());
                client.Send(Packet(0x05, 0x03, 0x00));
                client.IsFlashInstalled();
            }
            log = File.ReadAllText(logPath);
            Assert.Contains("Internal: on again", log);
            // The earlier text is gone, so switching logging on again started a fresh file.
            Assert.DoesNotContain("short line", log);
        }

        [Fact]
        public void FlashCheckIsAnsweredNotInstalled()
        {
            using (var client = new Client())
            {
                client.Receive();
                Assert.False(client.IsFlashInstalled());
            }
        }

        [Fact]
        public void SavedPatchChangesAreReportedForPatchFilesOnly()
        {
            // WriteAllText below throws if this folder does not exist.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Documents", "Eldarel", "Saved Patches");
            // A random eight-character part keeps runs from colliding with files left by earlier
            // ones.
            string name = "Test " + Guid.NewGuid().ToString("N").Substring(0, 8) + ".bstar";
            using (var client = new Client())
            {
                client.Receive();
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a patch");
                File.WriteAllText(Path.Combine(folder, name), "patch");

                // Each packet names the patch file, never notes.txt.
                ReceiveFolderMessage(client, name, enFileChangeTypeMessageID.FileCreated);
                File.Delete(Path.Combine(folder, "notes.txt"));
                File.Delete(Path.Combine(folder, name));
                ReceiveFolderMessage(client, name, enFileChangeTypeMessageID.FileDeleted);
            }
        }

        /// <summary>
        /// A file may also be reported as changed, before or after it is reported as created.
        /// </summary>
        private static void ReceiveFolderMessage(Client client, string name, enFileChangeTypeMessageID change)
        {
            byte[] packet;
            do
            {
                packet = client.Receive();
                Assert.Equal(new byte[] { 0x05, 0x01 }, new[] { packet[0], packet[1] });
                // Byte 3 is the name's length in bytes of UTF-16 starting at byte 4; "Test " plus
                // 8 characters plus ".bstar" is 19 characters, so 38 bytes.
                Assert.Equal(name, Encoding.Unicode.GetString(packet, 4, packet[3]));
            }
            while (packet[2] != (byte)change);
        }

        [Fact]
        public void ClientThatReconnectsIsServedAgain()
        {
            // Connects and drops at once; the pause gives the helper time to notice before the
            // next connection.
            new Client().Dispose();
            Thread.Sleep(200);
            using (var client = new Client())
            {
                AssertState(client.Receive(), true);
                byte[] packet = Packet(0x03, 0x05, 0x10, 0x01);
                client.Send(packet);
                Assert.Equal(packet, client.Receive());
            }
        }
    }
}
