using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace FenvaVo.Utilities
{
	/// <summary>
	/// Acts as both enumerable and its own enumerator, so every enumeration shares the same
	/// position and stream.
	/// </summary>
	public class StreamChunker : IEnumerable<byte[]>, IEnumerator<byte[]>, IStreamChunker
	{
		Stream _stream;
		int _currentChunk;

		/// <summary>
		/// Gets the chunk size for this instance
		/// </summary>
		public int ChunkSize { get; private set; }

		/// <summary>
		/// Gets the current offset
		/// </summary>
		public int CurrentOffset
		{
			// With _currentChunk at -1 before the first MoveNext, the offset is negative.
			get { return _currentChunk * ChunkSize; }
		}

		/// <summary>
		/// Gets the progress 0-100%
		/// </summary>
		public int Progress
		{
			get
			{
				// Throws DivideByZeroException for an empty stream; for example chunk 3 of size 60
				// in a 600-byte stream gives 30.
				return (int)((_currentChunk * ChunkSize * 100) / _stream.Length);
			}
		}

		/// <summary>
		/// Constructor from a byte[]
		/// </summary>
		/// <param name="data">The byte[] to chunk</param>
		/// <param name="chunkSize">Chunk size</param>
		public StreamChunker(byte[] data, int chunkSize)
		{
			Initialize(new MemoryStream(data), chunkSize);
		}

		/// <summary>
		/// Constructor from a Stream
		/// </summary>
		/// <param name="stream">Stream to wrap</param>
		/// <param name="chunkSize">Chunk size</param>
		public StreamChunker(Stream stream, int chunkSize)
		{
			Initialize(stream, chunkSize);
		}

		/// <summary>
		/// Gets the enumerator for this object
		/// </summary>
		/// <returns></returns>
		public IEnumerator<byte[]> GetEnumerator()
		{
			return this;
		}

		#region IEnumerator<byte[]> Members

		/// <summary>
		/// Gets the current chunk
		/// </summary>
		public byte[] Current
		{
			get
			{
				// Current reads from the stream on every access, so reading it twice for the same
				// chunk returns the next bytes instead.
				var buffer = new byte[this.ChunkSize];
				var remaining = (int)(_stream.Length - this.CurrentOffset);
				// Clamps the last chunk; for example 130 bytes in 60-byte chunks reads 60, 60 and
				// then 10.
				var size = (this.ChunkSize > remaining)
					? Math.Max(remaining, 0)
					: this.ChunkSize;

				var count = _stream.Read(buffer, 0, size);

				// Trims the buffer to the bytes actually read, since Read may return fewer than
				// requested.
				return buffer.Take(count).ToArray();
			}
		}

		/// <summary>
		/// Moves to the next chunk
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			// The first call moves from -1 to chunk 0; an empty stream never yields a chunk.
			_currentChunk++;
			return ((_stream.Length > 0) && (this.CurrentOffset < _stream.Length));
		}

		/// <summary>
		/// Resets the counter
		/// </summary>
		public void Reset()
		{
			// -1 means positioned before the first chunk, as the IEnumerator contract requires.
			_currentChunk = -1;
			_stream.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// Drops out
		/// </summary>
		public void Dispose()
		{
		}

		#endregion

		#region IEnumerator Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		object IEnumerator.Current
		{
			get { return this.Current; }
		}

		#endregion

		private void Initialize(Stream stream, int chunkSize)
		{
			// Seeking is needed because Reset rewinds the stream.
			if (!stream.CanSeek)
				throw new ArgumentException("Must be able to seek on given stream.");

			if (!stream.CanRead)
				throw new ArgumentException("Must be able to read from the given stream.");

			// A zero chunk size would make CurrentOffset stay at 0, so MoveNext would never
			// finish.
			if (chunkSize < 1)
				throw new ArgumentOutOfRangeException("ChunkSize must be greater than zero.");

			_stream = stream;
			this.ChunkSize = chunkSize;

			// Reset sets the starting position, so the first MoveNext lands on chunk 0.
			this.Reset();
		}
	}
}
