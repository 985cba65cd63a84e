using System;
using System.Collections.Generic;
using System.IO;
using FenvaVo;
using FenvaVo.Amp;

namespace FenvaVo.Utilities
{
    public class SectorChunker : IEnumerable<SectorChunk>, IEnumerator<SectorChunk>
    {
        /// <summary>
        /// The image is treated as 32 fixed sectors of 64 KiB each, so the bitmask selects among at
        /// most 2 MiB of the stream.
        /// </summary>
        private const int _sectorCount = 32;
        private const int _sectorSizeBytes = 64 * 1024;

        /// <summary>
        /// Each sector's flash address is this base plus its byte offset in the stream.
        /// </summary>
        private const int _flashAddress = 0x14000000;

        Stream _stream;

        public int Count { get { return _requiredSectors.Count; } }
        public int CurrentSector { get { return _currentSector; } }
        int _currentSector = -1;
        /// <summary>
        /// Holds sector numbers in ascending order; enumeration walks this list, not the raw sector
        /// range.
        /// </summary>
        List<int> _requiredSectors = new List<int>();

        public SectorChunker(Stream stream, uint sectorBitmask)
        {
            _stream = stream;
            for (int i = 0; i < _sectorCount; i++)
            {
                // The most significant bit maps to sector 0 and the least to sector 31, so a mask
                // of 0x80000001 selects sectors 0 and 31.
                var result = (sectorBitmask >> (31 - i)) & 0x01;

                if (result == 1)
                {
                    _requiredSectors.Add(i);
                }
            }
        }

        /// <summary>
        /// Based on the position in the required list: with four required sectors at index 2 this
        /// gives 50.
        /// </summary>
        public int Progress { get { return _currentSector * 100 / _requiredSectors.Count; } }


        /// <summary>
        /// Returns this same instance, so every enumeration shares one position and must go through
        /// Reset to start again.
        /// </summary>
        public IEnumerator<SectorChunk> GetEnumerator() { return this; }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        { return this; }

        /// <summary>
        /// Each read seeks and reads the stream again and builds a new packet; for sector 3 the
        /// address is 0x14000000 + 3 * 0x10000 = 0x14030000.
        /// </summary>
        public SectorChunk Current
        {
            get
            {
                var sectorData = new byte[_sectorSizeBytes];
                _stream.Seek(_requiredSectors[_currentSector] * _sectorSizeBytes, SeekOrigin.Begin);
                _stream.Read(sectorData, 0, _sectorSizeBytes);

                var messageBuilder = new IDCoreAmpMessageBuilder();

                var address = _flashAddress + (_requiredSectors[_currentSector] * _sectorSizeBytes);
                var programmingInfoPacket = messageBuilder.BuildProgrammingInfoPacket(address, sectorData);

                return new SectorChunk { ProgrammingInfoPacket = programmingInfoPacket, SectorData = sectorData };
            }
        }

        object System.Collections.IEnumerator.Current
        { get { return Current; } }

        public bool MoveNext()
        {
            // Incrementing before the check moves the first call from -1 to index 0.
            _currentSector++;
            return _currentSector < _requiredSectors.Count;
        }

        public void Reset()
        {
            _currentSector = -1;
            _stream.Seek(0, SeekOrigin.Begin);
        }

        public void Dispose() { }
    }

    public class SectorChunk
    {
        public byte[] ProgrammingInfoPacket { get; set; }
        public byte[] SectorData { get; set; }
    }
}
