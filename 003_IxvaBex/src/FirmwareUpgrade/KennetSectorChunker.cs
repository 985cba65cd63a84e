/*
 * Cuts a firmware image stream into the sectors selected by a bitmask for the Kennet addresser and
 * message builder. The constructor turns the mask into a list of sector indexes in ascending
 * order. MoveNext advances a cursor through that list. Current seeks to the chosen sector, reads
 * it, and wraps it with a programming-info packet for its address. Because the object enumerates
 * itself, every caller shares one cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenvaVo.Amp;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// A class for chunking a firmware image into sectors,
    /// according to the given bitmask.
    /// </summary>
    public class KennetSectorChunker : IEnumerable<KennetSectorChunk>, IEnumerator<KennetSectorChunk>
    {
        private Stream _stream;
        private int _currentSector = -1;
        private List<int> _requiredSectors = new List<int>();

        public KennetSectorChunker(Stream stream, uint sectorBitmask)
        {
            _stream = stream;

            int numSectors = KennetSectorAddresser.SectorCount;

            for (int i = 0; i < numSectors; i++)
            {
                // Sector i is taken from bit (numSectors - 1 - i), so the highest used bit is
                // sector 0: with 4 sectors, mask 0110 keeps sectors 1 and 2.
                uint sectorBit = (sectorBitmask >> (numSectors - 1 - i)) & 1;

                if (sectorBit == 1)
                {
                    _requiredSectors.Add(i);
                }
            }
        }

        public int Count
        {
            get { return _requiredSectors.Count; }
        }

        public int CurrentSector
        {
            get { return _currentSector; }
        }

        public int Progress
        {
            get
            {
                // Integer division of cursor * 100 by the required count, e.g. cursor 3 of 4 gives
                // 75; the count must be nonzero.
                return (_currentSector * 100) / _requiredSectors.Count;
            }
        }

        public IEnumerator<KennetSectorChunk> GetEnumerator()
        {
            // Hands back itself, so enumerating twice reuses the same cursor; call Reset between
            // passes.
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this;
        }

        public KennetSectorChunk Current
        {
            // Call only after MoveNext returned true; each read seeks from the start of the
            // stream, so the stream position left by other code does not matter.
            get
            {
                int sectorSize = KennetSectorAddresser.SectorSizeInBytes;

                byte[] buffer = new byte[sectorSize];

                int physicalSector = _requiredSectors[_currentSector];

                _stream.Seek(physicalSector * sectorSize, SeekOrigin.Begin);

                _stream.Read(buffer, 0, sectorSize);

                var builder = new KennetAmpMessageBuilder();

                int sectorAddress = KennetSectorAddresser.GetAddressOfSector(physicalSector);

                byte[] infoPacket = builder.BuildProgrammingInfoPacket(sectorAddress, buffer);

                var sectorChunk = new KennetSectorChunk()
                                      {
                                          ProgrammingInfoPacket = infoPacket,
                                          SectorData = buffer
                                      };

                return sectorChunk;
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            ++_currentSector;

            return _currentSector < _requiredSectors.Count;
        }

        /// <summary>
        /// Moving the cursor back to -1 makes the next MoveNext land on the first required sector.
        /// </summary>
        public void Reset()
        {
            _currentSector = -1;

            _stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Does not close the stream; whoever created it must dispose it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class KennetSectorChunk
    {
        public byte[] ProgrammingInfoPacket { get; set; }
        public byte[] SectorData { get; set; }
    }
}
