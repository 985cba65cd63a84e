using FenvaVo.Amp;
using IxvaBex.Amp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Writes the embedded Kennet firmware image to the amp sector by sector, as
    /// IDCoreFirmwarePackage does, with the Kennet flash maps and sector layout. Kennet's message
    /// builder makes the same boot-info, file-chunk and reboot packets as ID:Core's.
    /// </summary>
    public class KennetFirmwarePackage : IDCoreFirmwarePackage
    {
        public KennetFirmwarePackage(IAmpConnection connection)
            : this(connection, Assembly.GetExecutingAssembly().GetManifestResourceStream("IxvaBex.FirmwareUpgrade.KennetFullImage.bin"))
        {
        }

        /// <summary>
        /// The version is the newest release in KennetFirmwareFlashMaps: an amp on it has nothing
        /// left to write.
        /// </summary>
        public KennetFirmwarePackage(IAmpConnection connection, Stream dataStream)
            : base(connection, dataStream, new Version(1, 2, 2), Amps.Kennet, "KENNET")
        {
        }

        protected override List<SectorChunk> ChunkImage(Stream image, uint flashMap)
        {
            return new KennetSectorChunker(image, flashMap)
                .Select(x => new SectorChunk { ProgrammingInfoPacket = x.ProgrammingInfoPacket, SectorData = x.SectorData })
                .ToList();
        }
    }
}
