/*
 * Exposes the encrypted content of a file as a read-only Stream that decrypts as it reads. A
 * SecureFileHeader read from the wrapped stream gives the content's start offset and size, and
 * positions seen by callers are relative to that start. Read pulls ciphertext through a
 * BufferedBlockCipher from the CreateCipher callback, keeps surplus plaintext in PreProcessed, and
 * records in InternalDiffPosition how far the wrapped stream is ahead of the bytes delivered. A
 * seek clears that state and sets AdjustKey, so the next read rebuilds the cipher from the
 * preceding ciphertext block.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using PCLStorage;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Paddings;

namespace CyriLia.Framework.Security
{
    public class SecureStream : Stream, ISecureStream
    {
        public delegate int DecodeBytesDelegate(byte[] encodedBuffer, int encLength, byte[] outBuffer, int outIndex);

        /// <summary>
        /// Ciphertext source with the header in front; InternalPosition is its Position minus
        /// Header.ContentOffsetStart.
        /// </summary>
        private Stream wrappedStream;
        private bool autoCloseInputStream;
        /// <summary>
        /// Created on the first read with CreateCipher(null) and replaced by ResetCipher after each
        /// repositioning.
        /// </summary>
        private BufferedBlockCipher cipher;

        public bool showLog { get; set; }

        public ISecureFileHeader Header { get; set; }

        public long FullLength
        {
            get
            {
                return this.wrappedStream.Length;
            }
        }

        bool headersExtracted = false;

        /// <summary>
        /// Determina se o cipher requere ajustes em seu bloco, 
        /// geralmente em posições não divisíveil pelo bloco.
        /// </summary>
        private bool AdjustKey { get; set; }

        /// <summary>
        /// Define se a Exceção da Stream será vazada para cima
        /// ou processada na camada da Stream.
        /// </summary>
        public bool CaptureException { get; set; }

        /// <summary>
        /// Factory for the decrypting cipher: called with null to start at the beginning of the
        /// content, or with the ciphertext block that precedes the resume point; the result is cast
        /// to BufferedBlockCipher with as.
        /// </summary>
        public Func<byte[], object> CreateCipher { get; set; }

        public SecureStream()
        {
        }

        public SecureStream (Stream wrappedStream, bool autoCloseInputStream, bool captureException = true)
        {
            this.wrappedStream = wrappedStream;
            this.autoCloseInputStream = autoCloseInputStream;
            this.CaptureException = captureException;
            ExtractHeaders ();
        }

        /// <summary>
        /// Pairs with the parameterless constructor: opens the file read-only through PCLStorage,
        /// reads its header and takes ownership of the opened stream.
        /// </summary>
        public async Task LoadPath (string path)
        {
            var fileSystem = FileSystem.Current;
            var file = await fileSystem.GetFileFromPathAsync (path).ConfigureAwait (false);
            var st = await file.OpenAsync (PCLStorage.FileAccess.Read).ConfigureAwait (false);
            this.wrappedStream = st;
            ExtractHeaders ();
            this.autoCloseInputStream = true;
        }

        public void ExtractHeaders () {
            if (this.headersExtracted)
                return;
            
            Header = new SecureFileHeader (this.wrappedStream);

            // An invalid header releases the source, but Header stays set, so every later read
            // sees IsValid false and returns 0.
            if (!Header.IsValid)
            {
                this.wrappedStream.Dispose ();
            }
                
            this.headersExtracted = true;
        }

        public override void Flush ()
        {
        }

        /// <summary>
        /// Maps an offset to an absolute position in the wrapped stream: End counts from
        /// ContentOffsetStart + FileSize, and every other origin counts from ContentOffsetStart.
        /// With ContentOffsetStart 64, Seek(10, Begin) moves the source to 74.
        /// </summary>
        public long InternalSeek (long offset, SeekOrigin origin)
        {
            long offsetStart = Header.ContentOffsetStart;
            long offsetEnd = Header.ContentOffsetStart + Header.FileSize;

            long maxPosition = 0;

            if (origin == SeekOrigin.End)
            {
                maxPosition = offsetEnd + offset;
                origin = SeekOrigin.Begin;
            }
            else
            {
                maxPosition = offsetStart + offset;
                origin = SeekOrigin.Begin;
            }

            if (this.wrappedStream.Position==maxPosition)
                return this.Position;
            // The cipher state no longer matches the new position, so the next read must rebuild
            // it.
            AdjustKey = true;
            this.wrappedStream.Seek (maxPosition, origin);
            return this.InternalPosition;
        }

        /// <summary>
        /// Read-ahead plaintext and the position correction belong to the old position, so both are
        /// discarded before moving.
        /// </summary>
        public override long Seek (long offset, SeekOrigin origin)
        {
            var l_pos = this.InternalPosition;
            this.PreProcessed = null;
            this.InternalDiffPosition = 0;
            var n_pos = this.InternalSeek (offset, origin);
            return n_pos;
        }

        public override void SetLength (long value)
        {
        }

        long InternalDiffPosition { get; set; }
        /// <summary>
        /// Decrypted bytes from an earlier read that were not yet handed out; the next read serves
        /// them first.
        /// </summary>
        byte[] PreProcessed { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int bc = 0;
            bc = ReadLog(buffer, offset, count);
            return bc;
        }

        /// <summary>
        /// Serves pending plaintext first, then decrypts count plus two cipher blocks of
        /// ciphertext, copies at most count bytes after skipping recordBegin, and keeps the rest
        /// for later.
        /// </summary>
        public int ReadLog(byte[] buffer, int offset, int count)
        {
            int totalBytesProcessed = 0;
            int recordBegin = 0;

            if (Header != null && !Header.IsValid)
                return 0;

            if (this.cipher == null)
                this.cipher = CreateCipher(null) as BufferedBlockCipher;

            // ResetCipher returns how many decrypted bytes come before the requested position
            // inside its block. The flag is cleared only afterwards because ResetCipher seeks
            // again, and that seek sets the flag.
            if (AdjustKey)
            {
                recordBegin = this.ResetCipher();
                AdjustKey = false;
            }

            if (PreProcessed != null && PreProcessed.Length>0)
            {
                totalBytesProcessed = Math.Min(PreProcessed.Length, count);
                Buffer.BlockCopy(PreProcessed, 0, buffer, offset, totalBytesProcessed);

                var newPreProcessed = new byte[PreProcessed.Length - totalBytesProcessed];
                Buffer.BlockCopy(PreProcessed, totalBytesProcessed, newPreProcessed, 0, PreProcessed.Length - totalBytesProcessed);

                PreProcessed = newPreProcessed;
                offset += totalBytesProcessed;
                count -= totalBytesProcessed;

                if (count == 0)
                {
                    // Fully served from the read-ahead: the source did not move, so the gap
                    // shrinks by the bytes delivered.
                    this.InternalDiffPosition -= totalBytesProcessed;
                    return totalBytesProcessed;
                }
            }

            long rpos = this.wrappedStream.Position;
            // Reads two blocks more than asked, or 32 bytes without a cipher, so that output the
            // cipher holds back still covers count. encBuffer is double that size to leave room
            // for DoFinal output. With 16-byte blocks and count 100, 132 bytes are read into a
            // 264-byte buffer.
            var aec = this.cipher?.GetBlockSize() * 2 ?? 32;
            var addCount = Math.Max(count + aec, aec);
            var encBuffer = new byte[addCount * 2];

            var encBytesRead = this.InternalRead(encBuffer, 0, addCount);

            // Drops the recordBegin bytes that lie before the seek target inside its block.
            var readedCount = Math.Min(encBytesRead - recordBegin, count);
            var rpos2 = this.wrappedStream.Position;
            Buffer.BlockCopy(encBuffer, recordBegin, buffer, offset, readedCount);

            PreProcessed = new byte[encBytesRead - readedCount - recordBegin];

            totalBytesProcessed = readedCount + totalBytesProcessed;

            if (PreProcessed.Length > 0)
            {
                Buffer.BlockCopy(encBuffer, readedCount + recordBegin, PreProcessed, 0, PreProcessed.Length);
            }

            // Continuing the example: if 132 ciphertext bytes are consumed, 100 are delivered and
            // nothing is skipped, the gap grows by 32. Position then advances by 100 while
            // InternalPosition advances by 132.
            this.InternalDiffPosition += (rpos2 - rpos) - totalBytesProcessed - recordBegin;
            return totalBytesProcessed;
        }

        /// <summary>
        /// Metodo que reseta o cipher.
        /// </summary>
        /// <returns>Retorna o numero de bytes de ajuste necessario para reajustar o bloco.</returns>
        private int ResetCipher()
        {
            // With 16-byte blocks and InternalPosition 37, 5 bytes are unpositioned; the source
            // seeks to 16 and reads bytes 16..31, stopping at 32. The new cipher starts from that
            // block, and the read drops 5 bytes to land on 37.
            var blockSize = this.cipher.GetBlockSize();

            int unPositionedBytes = 0;
            byte[] resetBuffer = null;

            // Inside the first block there is no preceding ciphertext, so decryption restarts at
            // the content start with CreateCipher(null) and skips InternalPosition bytes.
            if (this.InternalPosition < blockSize)
            {
                unPositionedBytes = (int)this.InternalPosition;
                this.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                resetBuffer = new byte[blockSize];
                unPositionedBytes = (int)(this.InternalPosition % blockSize);
                long pos = this.InternalPosition - unPositionedBytes - blockSize;
                this.Seek(pos, SeekOrigin.Begin);
                wrappedStream.Read(resetBuffer, 0, resetBuffer.Length);
            }

            this.cipher = CreateCipher(resetBuffer) as BufferedBlockCipher;
            return unPositionedBytes;
        }

        /// <summary>
        /// Reads count ciphertext bytes, decrypts them into buffer at offset and returns the
        /// plaintext length; at the end of the source it also appends the cipher's DoFinal output.
        /// </summary>
        private int InternalRead (byte[] buffer, int offset, int count)
        {
            if (!wrappedStream.CanRead || (Header != null && !Header.IsValid))
                return 0;

            var resultlenght = 0;
            try
            {

                if (this.cipher == null)
                    return 0;

                long desiredcount = count;
                var available = wrappedStream.Length - wrappedStream.Position;
                var encBuff = new byte[count];

                var readedlength = resultlenght = wrappedStream.Read(encBuff, 0, encBuff.Length);

                if (resultlenght > 0)
                {
                    var processed = this.cipher.ProcessBytes(encBuff, 0, resultlenght);
                    if (processed != null)
                    {
                        resultlenght = processed.Length;
                        Buffer.BlockCopy(processed, 0, buffer, offset, resultlenght);

                        if (wrappedStream.Length == wrappedStream.Position)
                        {
                            var final = this.cipher.DoFinal();
                            Buffer.BlockCopy(final, 0, buffer, resultlenght, final.Length);
                            resultlenght += final.Length;
                        }
                    }
                    else
                        resultlenght = 0;
                }

                // Nothing came back, so DoFinal flushes whatever the cipher still holds.
                if (resultlenght == 0)
                {
                    
                    var final = this.cipher.DoFinal();
                    var dlength = final.Length;
                    dlength = Math.Min(dlength, final.Length);
                    Buffer.BlockCopy(final, 0, buffer, offset, dlength);
                    resultlenght = dlength;
                }
            }
            catch (Exception ex)
            {
                // When CaptureException is true, the error is swallowed and the length recorded so
                // far is returned.
                if (!CaptureException)
                    throw ex;
            }
            return resultlenght;
        }

        public override int ReadByte ()
        {
            var pos = this.InternalPosition;
            return base.ReadByte();
        }

        private string Print(byte[] buffer)
        {
            var vvv = "";
            foreach (var v in buffer)
            {
                vvv += string.Format("{0}-", v);
            }
            return vvv;
        }
            
        /// <summary>
        /// Only an owned source is released; with autoCloseInputStream false the caller keeps it
        /// open.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (this.autoCloseInputStream && this.wrappedStream != null)
            {
                this.wrappedStream.Close ();
                this.wrappedStream.Dispose ();
                this.wrappedStream = null;
            }
        }

        public override void Write (byte[] buffer, int offset, int count)
        {
        }

        public override bool CanRead {
            get {
                return wrappedStream.CanRead;
            }
        }

        public override bool CanSeek {
            get {
                return wrappedStream.CanSeek;
            }
        }

        public override bool CanWrite {
            get {
                return false;
            }
        }

        /// <summary>
        /// Uses Header.FileSize when a header exists; InternalSeek uses the same value for the End
        /// origin.
        /// </summary>
        public override long Length {
            get { 
                long length = wrappedStream.Length;
                if (Header != null)
                    length = Header.FileSize;

                return length;
            }
        }

        /// <summary>
        /// Offset into the content minus the read-ahead gap; the setter seeks from the content
        /// start.
        /// </summary>
        public override long Position {
            get {
                long pos = this.InternalPosition;
                pos = pos - this.InternalDiffPosition;

                return pos;
            }
            set {
                this.InternalPosition = value;
            }
        }

        public long InternalPosition {
            get {
                return this.wrappedStream.Position - Header.ContentOffsetStart;
            }
            set {
                Seek (value, SeekOrigin.Begin);
            }
        }
    }
}
