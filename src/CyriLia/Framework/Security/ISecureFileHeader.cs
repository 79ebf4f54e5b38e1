/*
 * Contract for a disposable secure-file header that exposes read-only version, size, key index,
 * checksum, content offset and streams, and can be built by CreateHeader.
 */
using System;
using System.IO;

namespace CyriLia.Framework.Security
{
	public interface ISecureFileHeader : IDisposable
	{
		int Version { get; }
		int FileSize { get; }
		int KeyIndex { get; }
		string Checksum { get; }

		int ContentOffsetStart { get; }

		Stream ContentStream { get; }

		Stream HeaderStream { get; }

		bool IsValid { get; }

		void CreateHeader(int version = 3, int fileSize = int.MinValue, int keyIndex = 0, byte[] customData = null);
	}
}
