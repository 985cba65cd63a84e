/*
 * Contract for walking a stream in byte-array chunks while reporting percentage progress.
 */
using System;
using System.Collections.Generic;

namespace FenvaVo.Utilities
{
	public interface IStreamChunker
	{
		byte[] Current { get; }

		void Dispose();

		IEnumerator<byte[]> GetEnumerator();

		bool MoveNext();

		int Progress { get; }

		void Reset();
	}
}
