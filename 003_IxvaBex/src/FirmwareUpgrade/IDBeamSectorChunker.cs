/*
 * Splits a firmware image stream into sectors for programming and picks the sectors from a
 * bitmask. The constructor turns the mask into an ordered list of sector indexes. MoveNext moves a
 * cursor along that list. Current seeks the stream to the sector under the cursor, reads it, and
 * pairs the bytes with a programming-info packet built for that sector's address. The class is its
 * own enumerator, so every enumeration shares one cursor.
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
    public class IDBeamSectorChunker : IEnumerable<IDBeamSectorChunk>, IEnumerator<IDBeamSectorChunk>
    {
        private Stream _stream;
        private int _currentSector = -1;
        private List<int> _requiredSectors = new List<int>();

        public IDBeamSectorChunker(Stream stream, uint sectorBitmask)
        {
            _stream = stream;

            int numSectors = IDBeamSectorAddresser.SectorCount;

            for (int i = 0; i < numSectors; i++)
            {
                // Bit (numSectors - 1 - i) selects sector i, so higher bits map to lower sectors:
                // with 4 sectors and mask 1010, i=0 reads bit 3 (1) and i=2 reads bit 1 (1),
                // keeping sectors 0 and 2.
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
                // Integer percentage of the cursor position over the required count, e.g. cursor 1
                // with 4 sectors gives 25; it reports sectors already passed, not the one being
                // sent, and needs a nonzero Count.
                return (_currentSector * 100) / _requiredSectors.Count;
            }
        }

        public IEnumerator<IDBeamSectorChunk> GetEnumerator()
        {
            // Returns this same instance, so a second foreach continues from the shared cursor and
            // yields nothing after a full pass unless Reset is called first.
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this;
        }

        public IDBeamSectorChunk Current
        {
            // Valid only after MoveNext has returned true, since the cursor starts at -1; each
            // access seeks and reads again and returns new arrays.
            get
            {
                int sectorSize = IDBeamSectorAddresser.SectorSizeInBytes;

                byte[] buffer = new byte[sectorSize];

                int physicalSector = _requiredSectors[_currentSector];

                _stream.Seek(physicalSector * sectorSize, SeekOrigin.Begin);

                _stream.Read(buffer, 0, sectorSize);

                var builder = new IDBeamAmpMessageBuilder();

                int sectorAddress = IDBeamSectorAddresser.GetAddressOfSector(physicalSector);

                byte[] infoPacket = builder.BuildProgrammingInfoPacket(sectorAddress, buffer);

                var sectorChunk = new IDBeamSectorChunk()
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

        public void Reset()
        {
            _currentSector = -1;

            _stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Leaves the stream open, so the caller keeps ownership of it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IDBeamSectorChunk
    {
        public byte[] ProgrammingInfoPacket { get; set; }
        public byte[] SectorData { get; set; }
    }
}
