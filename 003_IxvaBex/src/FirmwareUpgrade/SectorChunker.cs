using System.Collections;
using System.Collections.Generic;
using System.IO;
using FenvaVo.Amp;

namespace IxvaBex.FirmwareUpgrade
{
    /// <summary>
    /// Is its own enumerator, so all enumerations share one position; call Reset before a second
    /// pass, as Dispose does nothing.
    /// </summary>
    public class SectorChunker : IEnumerable<SectorChunk>, IEnumerator<SectorChunk>
    {
        public int Count { get { return _requiredSectors.Count; } }
        public int CurrentSector { get { return _currentSector; } }
 
        private Stream _stream;
        private int _currentSector = -1;

        //Sector numbers para to this list which we are going to need.
        private List<int> _requiredSectors = new List<int>();

        //Constructor.
        public SectorChunker(Stream stream, uint sectorBitmask)
        {
            _stream = stream;

            //If bit 20 corresponds to this sector, then we need to upgrade this sector.
            int sectorCount = IDCoreSectorAddresser.SectorCount;
            for (int i = 0; i < sectorCount; i++)
            {
                // Bit (sectorCount - 1 - i) selects sector i; e.g. with 4 sectors, mask 0b1010
                // selects sectors 0 and 2.
                uint nextBit = (sectorBitmask >> (sectorCount - 1) - i) & 1; 
                if(nextBit == 1)
                {
                    _requiredSectors.Add(i);
                }
            }
        }
        #region IEnumerable Members
        
        public int Progress
        {  
            get 
            {
                // Percent of required sectors passed, e.g. index 3 of 10 gives 30; it is -10
                // before the first MoveNext, and zero required sectors divides by zero.
                return (_currentSector * 100) / _requiredSectors.Count;
            }
        }

        public IEnumerator<SectorChunk> GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        #endregion

        #region IEnumerator Members

        // 		•	IEnumerable is the basic interface to indicate an object can be enumerated.
        //  •	IEnumerator is the interface that does the enumeration.
        //  •	IEnumerable has one method GetEnumerator() that returns an enumerator
        //  •	IEnumerator has the method MoveNext() that gets the next item.
        //  Current and Reset() as well.

        public SectorChunk Current
        {
            // Valid only after MoveNext returns true; each access seeks, reads and builds the
            // packet again.
            get
            {
                int sectorSizeInbytes = IDCoreSectorAddresser.SectorSizeInBytes;
                byte[] data = new byte[sectorSizeInbytes];

                //Read from the stream.
                int sectorNumber = _requiredSectors[_currentSector];
                // Sector n starts at n * SectorSizeInBytes in the image; the device address comes
                // from GetAddressOfSector.
                _stream.Seek(sectorNumber * sectorSizeInbytes, SeekOrigin.Begin);
                _stream.Read(data, 0, sectorSizeInbytes);

                IDCoreAmpMessageBuilder builder = new IDCoreAmpMessageBuilder();
                int addressOfsector = IDCoreSectorAddresser.GetAddressOfSector(sectorNumber);
                byte[] dataPacket = builder.BuildProgrammingInfoPacket(addressOfsector, data);

                return new SectorChunk{ ProgrammingInfoPacket = dataPacket, SectorData = data };
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            _currentSector++;

            return _currentSector < _requiredSectors.Count;
        }

        public void Reset()
        {
            _currentSector = -1;
            _stream.Seek(0, SeekOrigin.Begin);
        }

        public void Dispose()
        {
            //Nothing to do.
        }
        #endregion
    }

    public class SectorChunk
    {
        public byte[] ProgrammingInfoPacket { get; set; }
        public byte[] SectorData { get; set; }
    }
}
