/*
 * Unit tests of the firmware-upgrade helpers: which flash sectors the sector chunker emits for a
 * mask and at which addresses, the flash map returned per version, the CRC routine and the
 * fixed-size stream chunker. Each test builds its input in memory, so none needs an amplifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using FenvaVo.Amp;
using FenvaVo.Utilities;
using IxvaBex.FirmwareUpgrade;
using Xunit;

namespace InsiderServer.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void SectorChunkerSendsTheMaskedSectorsToTheirFlashAddresses()
        {
            // 32 sectors of 64 KiB, each filled with its own number; the mask's top bit is sector 0.
            var image = new byte[32 * 0x10000];
            for (int i = 0; i < image.Length; i++)
                image[i] = (byte)(i / 0x10000);
            // The mask 0x40000001 has bit 30 and bit 0 set; counting from the top bit as sector 0,
            // that gives sectors 1 and 31, hence two chunks filled with 1 and 31.
            var chunker = new IxvaBex.FirmwareUpgrade.SectorChunker(new MemoryStream(image), 0x40000001u);

            var chunks = chunker.ToList();

            Assert.Equal(2, chunks.Count);
            Assert.All(chunks[0].SectorData, b => Assert.Equal(1, b));
            Assert.All(chunks[1].SectorData, b => Assert.Equal(31, b));
            // The address of sector 31 is 0x14000000 + 31 × 0x10000 = 0x141F0000, so the packet
            // must match one built for that address.
            var expected = new IDCoreAmpMessageBuilder().BuildProgrammingInfoPacket(0x14000000 + 31 * 0x10000, chunks[1].SectorData);
            Assert.Equal(expected, chunks[1].ProgrammingInfoPacket);
        }

        [Fact]
        public void FlashMapJoinsTheMapsOfEveryNewerRelease()
        {
            var maps = new IDCoreFirmwareFlashMaps();

            Assert.Equal(0xF8000000u, maps.GetFlashMapForVersion(new Version("1.0.2")));
            // A release for which no newer map applies gives 0, so no sectors are selected.
            Assert.Equal(0u, maps.GetFlashMapForVersion(new Version("1.2.1")));
        }

        [Fact]
        public void CrcIsTheXmodemCrc16()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");

            // 0x31C3 is the published CRC-16/XMODEM check value for the ASCII digits 1 to 9.
            Assert.Equal(0x31C3, Crc.Calculate(data, data.Length));
        }

        [Fact]
        public void StreamChunkerCutsAtSixtyBytesWithAShortLastChunk()
        {
            // 130 bytes cut at 60 give 60, 60 and the remaining 10.
            var chunks = new StreamChunker(new byte[130], 60).ToList();

            Assert.Equal(new[] { 60, 60, 10 }, chunks.Select(c => c.Length).ToArray());
        }
    }
}
