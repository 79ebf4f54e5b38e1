/*
 * Reads and builds the header that precedes the encrypted body of a secure file. When reading, it
 * takes a version byte and a 4-byte big-endian file size, then per version: v1 has 256 custom
 * bytes; v2 has a key-index byte and 255 custom bytes; v3 has a key-index byte, a 4-byte
 * big-endian custom size and that many bytes. The header ends with 8 checksum characters. Every
 * byte read is also copied into HeaderStream so the header can be reproduced. CreateHeader builds
 * the write-side layout in HeaderStream, and ContentOffsetStart marks where ciphertext begins.
 */
using System;
using System.IO;
using System.Text;

namespace CyriLia.Framework.Security
{
    [InstanceIoC(SpecificType = typeof(ISecureFileHeader))]
    public class SecureFileHeader : ISecureFileHeader, IDisposable
    {
        /// <summary>
        /// Prefix mixed into the checksum hash; changing it makes every existing header fail
        /// validation.
        /// </summary>
        private const string SECRET_KEY = "f963c";

        public int Version { get; set; }

        public int FileSize { get; private set; }
        public string Checksum { get; private set; }

        /// <summary>
        /// Byte offset of the encrypted body: for a v3 header with no custom data it is 1 + 4 + 1 +
        /// 4 + 0 + 8 = 18, and for v2 it is 1 + 4 + 1 + 255 + 8 = 269.
        /// </summary>
        public int ContentOffsetStart { get; private set; }

        public int KeyIndex { get; private set; }

        public Stream ContentStream { get; private set; }

        public Stream HeaderStream { get; private set; }

        public bool IsValid { get; private set; }

        public int CustomDataSize { get; private set; }

        public byte[] CustomData { get; private set; }

        public SecureFileHeader(Stream stream)
        {
            this.ContentStream = stream;
            this.ExtractHeader();
        }

        public SecureFileHeader()
        {
        }

        /// <summary>
        /// Parses the header from the start of a seekable stream; IsValid becomes true only after
        /// every version-specific step and the checksum succeed. On an empty stream, ReadByte gives
        /// -1 as the version.
        /// </summary>
        private void ExtractHeader()
        {
            if (this.ContentStream == null)
            {
                this.IsValid = false;
                return;
            }

            if (this.ContentStream?.CanSeek ?? false)
                this.ContentStream.Seek(0, SeekOrigin.Begin);


            this.HeaderStream = new MemoryStream();

            this.Version = this.ExtractVersion();
            if (!this.ExtractFileSize())
                return;

            //v1
            if (Version == 1 && !this.ExtractV1())
                return;

            if (Version == 2 && !this.ExtractV2())
                return;
            // END V2

            if (Version == 3 && !this.ExtractV3())
                return;

            // Versions outside 1 to 3 fall through to here and leave IsValid false.
            if (Version < 1 || Version > 3)
                return;

            this.ContentOffsetStart = (int)this.ContentStream.Position;
            this.IsValid = true;
        }

        private bool ExtractV1()
        {
            this.CustomDataSize = 256;
            return this.ExtractCustomData(this.CustomDataSize) && ExtractChecksum();
        }

        private bool ExtractV2()
        {
            this.KeyIndex = this.ExtractKeyIndex();
            // v2 reserves 255 custom bytes, and the key-index byte comes before them.
            this.CustomDataSize = 255;
            return this.ExtractCustomData(this.CustomDataSize) && ExtractChecksum();
        }

        private bool ExtractV3()
        {
            this.KeyIndex = this.ExtractKeyIndex();
            // v3 takes the custom size from the stream; a negative value makes the array
            // allocation throw.
            this.CustomDataSize = this.ExtractCustomDataSize();
            return this.ExtractCustomData(this.CustomDataSize) && ExtractChecksum();
        }


        private int ExtractVersion()
        {
            var version = this.ContentStream.ReadByte();
            this.HeaderStream.WriteByte((byte)version);
            return version;
        }

        private int ExtractKeyIndex()
        {
            var keyIndex = this.ContentStream.ReadByte();
            this.HeaderStream.WriteByte((byte)keyIndex);
            return keyIndex;
        }

        /// <summary>
        /// Reads 8 bytes and compares them with the first 8 hex characters of MD5(SECRET_KEY +
        /// version + file size), both numbers as decimal text; for example, version 3 and size 1000
        /// hash SECRET_KEY followed by "31000".
        /// </summary>
        private bool ExtractChecksum()
        {
            byte[] data = new byte[8];
            var checksumBytesRead = this.ContentStream.Read(data, 0, data.Length);
            this.HeaderStream.Write(data, 0, data.Length);

            if (checksumBytesRead != data.Length)
                return false;

            this.Checksum = Encoding.UTF8.GetString(data, 0, data.Length);

            return this.Checksum == Security.MD5.Hash(SECRET_KEY + this.Version + this.FileSize).Substring(0, 8);
        }

        /// <summary>
        /// The buffer is copied into HeaderStream even when the read falls short; only the return
        /// value reports the shortfall.
        /// </summary>
        private bool ExtractCustomData(int size)
        {
            this.CustomData = new byte[size];
            var result = this.ContentStream.Read(this.CustomData, 0, this.CustomData.Length) == size;
            this.HeaderStream.Write(this.CustomData, 0, this.CustomData.Length);

            return result;
        }

        private bool ExtractFileSize()
        {
            byte[] fileSize = new byte[4];
            this.ContentStream.Read(fileSize, 0, fileSize.Length);
            // Big-endian: bytes 00 00 03 E8 give 1000.
            this.FileSize = ((fileSize[0] & 0xFF) << 24) | ((fileSize[1] & 0xFF) << 16) | ((fileSize[2] & 0xFF) << 8) | (fileSize[3] & 0xFF);
            this.HeaderStream.Write(fileSize, 0, fileSize.Length);

            return true;
        }

        private int ExtractCustomDataSize()
        {
            byte[] customDataSize = new byte[4];
            this.ContentStream.Read(customDataSize, 0, customDataSize.Length);
            var size = ((customDataSize[0] & 0xFF) << 24) | ((customDataSize[1] & 0xFF) << 16) | ((customDataSize[2] & 0xFF) << 8) | (customDataSize[3] & 0xFF);
            this.HeaderStream.Write(customDataSize, 0, customDataSize.Length);

            return size;
        }

        public void CreateHeader(int version = 3, int fileSize = Int32.MinValue, int keyIndex = 0, byte[] customData = null) =>
            InternalCreateHeader(version, fileSize, keyIndex, customData);
        

        private void InternalCreateHeader(int version = 3, int fileSize = Int32.MinValue, int keyIndex = 0, byte[] customData = null)
        {
            // v1 and v2 force sizes of 256 and 255 whatever customData holds; v3 uses customData's
            // length, or the current CustomDataSize (0 on a fresh instance) when customData is
            // null.
            if (customData != null)
                this.CustomDataSize = customData.Length;

            if(version == 1)
                this.CustomDataSize = 256;

            if(version == 2)
                this.CustomDataSize = 255;

            if(customData == null)
                customData = new byte[this.CustomDataSize];

            this.Version = version;
            this.FileSize = fileSize;
            this.KeyIndex = keyIndex;
            this.CustomData = customData;

            // Convert.ToByte throws OverflowException outside 0 to 255, so the version and key
            // index must each fit in one byte.
            byte[] version_bytes = new byte[] { Convert.ToByte(this.Version) };

            byte[] fileSize_bytes = new byte[4];
            fileSize_bytes[0] = (byte)((FileSize >> 24) & 0xFF);
            fileSize_bytes[1] = (byte)((FileSize >> 16) & 0xFF);
            fileSize_bytes[2] = (byte)((FileSize >> 8) & 0xFF);
            fileSize_bytes[3] = (byte)(FileSize & 0xFF);

            byte[] keyIndex_bytes = new byte[] { Convert.ToByte(this.KeyIndex) };

            byte[] customDataSize_bytes = new byte[4];
            customDataSize_bytes[0] = (byte)((CustomDataSize >> 24) & 0xFF);
            customDataSize_bytes[1] = (byte)((CustomDataSize >> 16) & 0xFF);
            customDataSize_bytes[2] = (byte)((CustomDataSize >> 8) & 0xFF);
            customDataSize_bytes[3] = (byte)(CustomDataSize & 0xFF);

            byte[] customData_bytes = new byte[this.CustomDataSize];
            // Copies customData truncated or zero-padded to CustomDataSize, so 300 bytes given to
            // a v2 header keep only the first 255.
            Array.Copy(this.CustomData, customData_bytes, Math.Min(this.CustomData.Length, customData_bytes.Length));

            this.Checksum = Security.MD5.Hash(SECRET_KEY + this.Version + this.FileSize).Substring(0, 8);
            byte[] checksum_bytes = Encoding.UTF8.GetBytes(this.Checksum);

            this.HeaderStream = new MemoryStream();
            this.HeaderStream.Write(version_bytes, 0, version_bytes.Length);
            this.HeaderStream.Write(fileSize_bytes, 0, fileSize_bytes.Length);
            this.HeaderStream.Write(keyIndex_bytes, 0, keyIndex_bytes.Length);

            // Only v3 and later carry the explicit custom-size field.
            if (this.Version >= 3) this.HeaderStream.Write(customDataSize_bytes, 0, customDataSize_bytes.Length);

            this.HeaderStream.Write(customData_bytes, 0, customData_bytes.Length);
            this.HeaderStream.Write(checksum_bytes, 0, checksum_bytes.Length);
            this.ContentOffsetStart = (int)this.HeaderStream.Length;

            this.IsValid = true;
        }

        /// <summary>
        /// Disposes HeaderStream and swaps in Stream.Null so later reads don't hit a disposed
        /// stream; ContentStream is only detached, not disposed, since the caller owns it.
        /// </summary>
        public void Dispose()
        {
            this.ContentStream = Stream.Null;

            this.HeaderStream?.Dispose();
            this.HeaderStream = Stream.Null;
        }
    }
}
