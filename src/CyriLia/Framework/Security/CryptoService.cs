/*
 * Encrypts and decrypts secure files with AES in CBC mode with PKCS7 padding through BouncyCastle,
 * and also generates RSA keys, reads and writes them as PEM, and applies PKCS#1 RSA encryption. A
 * secure file is a SecureFileHeader followed by ciphertext. The header's key index picks a base
 * key from SecureKeys. For path-based files that key is hashed with the file name and the device
 * Udid into a 32-character hex string whose UTF-8 bytes become a 256-bit AES key. Write builds the
 * header and streams the encrypted body after it, while the Open overloads return a SecureStream
 * whose CreateCipher delegate SetupCipher fills in for decryption. The re-encrypt methods decrypt
 * through a SecureStream with one key and write a new header plus body under another key, keeping
 * the original key index.
 */
using CyriLia.Framework.IO;
using CyriLia.Framework.Utilities;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CyriLia.Framework.Security
{
    [LazySingletonIoC]
    public class CryptoService : ICryptoService, ICryptoServiceBase
    {
        /// <summary>
        /// Chunk size read from the input on each pass of the AES loops; a pass may emit fewer or
        /// more bytes than it read, because the padded cipher holds back partial blocks.
        /// </summary>
        private const int bufferLength = 1024;
        /// <summary>
        /// RSA modulus size in bits used by GenerateRsaKeys.
        /// </summary>
        private const int RsaStrength = 2048;

        public static Org.BouncyCastle.Crypto.Paddings.IBlockCipherPadding ss;

        /// <summary>
        /// Source of the Udid that is mixed into per-device content keys.
        /// </summary>
        private IDeviceInfo deviceInfo { get; set; }

        private CyriLia.Framework.Authentication.IAuthService authService { get; set; }

        /// <summary>
        /// Used by Write and the path-based ReencryptSunflowerContent to create, rename and delete
        /// files.
        /// </summary>
        private IRDPFileSystem fileSystem { get; set; }

        /// <summary>
        /// Optional hook for ReencryptWithNewKey: when it returns a result, the stream from its
        /// Process call is encrypted instead of the decrypted input, and both are disposed
        /// afterwards.
        /// </summary>
        public Func<ICustomStreamResult> PreCrypto { get; set; }

        public CryptoService(IDeviceInfo deviceInfo, CyriLia.Framework.Authentication.IAuthService authService, IRDPFileSystem fileSystem)
        {
            this.deviceInfo = deviceInfo;
            this.authService = authService;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Decided only by the ".s" suffix, and the comparison is case-sensitive, so "a.S" is not
        /// treated as secure.
        /// </summary>
        public Task<bool> IsSecureFile(string path)
            => Task.FromResult(path.EndsWith(".s", StringComparison.InvariantCulture));

        /// <summary>
        /// Returns the first PEM object cast to a key; a PEM that PemReader reads as a key pair
        /// fails the cast with InvalidCastException.
        /// </summary>
        public Org.BouncyCastle.Crypto.AsymmetricKeyParameter LoadRsaPublicKey(TextReader inputStream)
        {
            var pemReader = new Org.BouncyCastle.OpenSsl.PemReader(inputStream);
            var obj = pemReader.ReadObject();
            return (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)obj;
        }

        /// <summary>
        /// Expects PemReader to read the PEM object as a key pair and returns only its private
        /// half; a bare public-key PEM fails the cast.
        /// </summary>
        public Org.BouncyCastle.Crypto.AsymmetricKeyParameter LoadRsaPrivateKey(TextReader inputStream)
        {
            var pemReader = new Org.BouncyCastle.OpenSsl.PemReader(inputStream);
            var obj = (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)pemReader.ReadObject();
            return obj.Private;
        }

        /// <summary>
        /// Produces a 2048-bit RSA pair with public exponent 0x10001 (65537) and prime certainty
        /// 80, using a SHA1PRNG generator reseeded with 18 bytes from its own GenerateSeed.
        /// </summary>
        public Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair GenerateRsaKeys()
        {
            var random = Org.BouncyCastle.Security.SecureRandom.GetInstance("SHA1PRNG");
            var seed = random.GenerateSeed(18);
            random.SetSeed(seed);

            var gen = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            gen.Init(new Org.BouncyCastle.Crypto.Parameters.RsaKeyGenerationParameters(new Org.BouncyCastle.Math.BigInteger("10001", 16), random, RsaStrength, 80));
            return gen.GenerateKeyPair();
        }

        /// <summary>
        /// Turns a key string into AES key bytes: a string shorter than 32 characters throws, a
        /// longer one is cut to 32, and the result is UTF-8 encoded. The MD5 hex strings used here
        /// are 32 ASCII characters, which gives 32 bytes, i.e. AES-256; non-ASCII characters would
        /// encode to more than 32 bytes.
        /// </summary>
        public byte[] AesKeyFromString(string key)
        {
            if (key.Length < 32)
                throw new Exception("A chave deve ter 32 caracteres, input foi de " + key.Length);
            else if (key.Length > 32)
                key = key.Substring(0, 32);

            return Encoding.UTF8.GetBytes(key.ToCharArray());
        }

        /// <summary>
        /// Rewinds a seekable input and encrypts it in 1024-byte chunks into toStream, or into a
        /// new MemoryStream when toStream is null, then appends the final padded block. Output goes
        /// after whatever toStream already holds, which is how Write places the body after the
        /// header. PKCS7 always pads: 1000 input bytes become 1008, and exactly 1024 become 1040.
        /// </summary>
        public Stream EncryptAes(byte[] key, Stream input, Stream toStream = null)
        {
            if (toStream == null)
                toStream = new MemoryStream();

            if (input.CanSeek)
                input.Position = 0;

            var cipher = CreateAesCipher(key, true);

            var inBuffer = new byte[bufferLength];
            int length;
            while ((length = input.Read(inBuffer, 0, bufferLength)) > 0)
            {
                var output = cipher.ProcessBytes(inBuffer, 0, length);
                // ProcessBytes returns null when the chunk only filled the cipher's internal block
                // buffer, so nothing is written on that pass.
                if (output != null)
                    toStream.Write(output, 0, output.Length);
            }

            var fin = cipher.DoFinal();
            toStream.Write(fin, 0, fin.Length);
            if (toStream.CanSeek)
                toStream.Position = 0;

            return toStream;
        }

        /// <summary>
        /// Reads the header from the given stream and decrypts with the SecureKeys entry for its
        /// key index as is, without the file-name and Udid mixing that Open(string) and Write
        /// apply.
        /// </summary>
        public async Task<Stream> Open(Stream path)
        {
            SecureStream secureStream = new SecureStream(path, true, true);
            var key = SecureKeys.CorrectKey(secureStream.Header.KeyIndex);

            var keyForCipher = AesKeyFromString(key);
            SetupCipher(secureStream, keyForCipher);
            return secureStream;
        }

        /// <summary>
        /// Loads the file, then derives the key from the header's key index, the file name and the
        /// Udid. The file name includes its ".s" suffix, just as in Write. A renamed file, or a
        /// file copied to another device, therefore gets a different key.
        /// </summary>
        public async Task<Stream> Open(string path)
        {
            SecureStream secureStream = new SecureStream();

            await secureStream.LoadPath(path).ConfigureAwait(false);

            var key = SecureKeys.CorrectKey(secureStream.Header.KeyIndex);
            key = await CreateContentUniqueDeviceKey(Path.GetFileName(path), key);

            var keyForCipher = AesKeyFromString(key);
            SetupCipher(secureStream, keyForCipher);
            return secureStream;
        }

        /// <summary>
        /// Ensures the ".s" suffix, picks a random key index and derives the per-file, per-device
        /// key from the final file name. It then writes the header followed by the ciphertext into
        /// a new file and returns the path actually used. The input must report Length, which is
        /// stored in the header as the plaintext size.
        /// </summary>
        public async Task<string> Write(Stream stream, string path)
        {
            if (!path.EndsWith(".s", StringComparison.InvariantCulture))
                path += ".s";

            var basename = Path.GetFileName(path);

            var keyIndex = SecureKeys.RandowKeyIndex();

            var key = SecureKeys.CorrectKey(keyIndex);

            key = await CreateContentUniqueDeviceKey(basename, key).ConfigureAwait(false);

            var pass = AesKeyFromString(key);

            SecureFileHeader header = new SecureFileHeader();
            header.CreateHeader(fileSize: (int)stream.Length, keyIndex: keyIndex);
            // The header bytes must come first so the encrypted body starts at ContentOffsetStart
            // when the file is read back.
            using (Stream outFile = await fileSystem.File.Create(path).ConfigureAwait(false))
            {
                var headerStream = header.HeaderStream;
                headerStream.Seek(0, SeekOrigin.Begin);
                headerStream.CopyTo(outFile);
                EncryptAes(pass, stream, outFile);
            }

            header.Dispose();

            return path;
        }

        /// <summary>
        /// Installs the decryption factory on the SecureStream: the key is captured here, and the
        /// bytes passed to the delegate are used as the CBC IV.
        /// </summary>
        private void SetupCipher(SecureStream stream, byte[] key)
        {
            stream.CreateCipher = (bytes) =>
            {
                return CreateAesCipher(key, false, bytes);
            };
        }

        /// <summary>
        /// Decrypts the whole input into a new MemoryStream, which comes back rewound.
        /// </summary>
        public Stream DecryptAes(byte[] key, Stream encodedInput, bool autoCloseInputStream = true)
        {
            MemoryStream toStream = new MemoryStream();
            DecryptAes(key, encodedInput, toStream, autoCloseInputStream);
            return toStream;
        }

        /// <summary>
        /// Works like EncryptAes in reverse: rewinds a seekable input, decrypts in 1024-byte chunks
        /// and lets DoFinal strip the PKCS7 padding. DoFinal throws InvalidCipherTextException when
        /// the last block's padding does not check out, as with a wrong key. Output is appended to
        /// outStream, which is rewound if seekable.
        /// </summary>
        public void DecryptAes(byte[] key, Stream encodedInput, Stream outStream, bool autoCloseInputStream = true)
        {
            if (encodedInput.CanSeek)
                encodedInput.Position = 0;

            var cipher = CreateAesCipher(key, false);

            byte[] inBuffer = new byte[bufferLength];

            int length;
            while ((length = encodedInput.Read(inBuffer, 0, bufferLength)) > 0)
            {
                var output = cipher.ProcessBytes(inBuffer, 0, length);
                if (output != null)
                    outStream.Write(output, 0, output.Length);
            }

            var fin = cipher.DoFinal();
            outStream.Write(fin, 0, fin.Length);
            if (outStream.CanSeek) outStream.Position = 0;
        }

        /// <summary>
        /// Runs the synchronous DecryptAes on the thread pool.
        /// </summary>
        public async Task<Stream> DecryptAesAsync(byte[] key, Stream encodedInput, bool autoCloseInputStream = true) =>
            await Task.Run(() => DecryptAes(key, encodedInput, autoCloseInputStream));

        /// <summary>
        /// Decrypts inSecureStream with decKey and re-encrypts it into toStream under encKey. The
        /// fresh header keeps the input's key index and records the length of the stream actually
        /// encrypted. The cipher factory is set before ExtractHeaders. toStream is written from
        /// position 0, and neither stream is disposed here.
        /// </summary>
        public async Task ReencryptWithNewKey(byte[] decKey, byte[] encKey, SecureStream inSecureStream, Stream toStream)
        {
            var cryptCipher = CreateAesCipher(encKey, true);
            var inBuffer = new byte[bufferLength];

            SetupCipher(inSecureStream, decKey);

            if (inSecureStream.Header == null)
                inSecureStream.ExtractHeaders();

            int length;


            Stream customStream = null;
            var customResult = PreCrypto?.Invoke();
            if (customResult != null)
            {
                customStream = await customResult.Process(inSecureStream);
                if (customStream != null)
                    customStream.Seek(0, SeekOrigin.Begin);
            }

            var finalStreamToBeCrypt = customStream ?? inSecureStream;

            if (finalStreamToBeCrypt.CanSeek)
                finalStreamToBeCrypt.Seek(0, SeekOrigin.Begin);

            if (toStream.CanSeek)
                toStream.Seek(0, SeekOrigin.Begin);

            // Position is set without a CanSeek check, so both streams must be seekable at this
            // point.
            finalStreamToBeCrypt.Position = 0;
            toStream.Position = 0;

            SecureFileHeader header = new SecureFileHeader();
            // The size comes from the plaintext or the PreCrypto output, not from the old header.
            header.CreateHeader(fileSize: (int)finalStreamToBeCrypt.Length, keyIndex: inSecureStream.Header.KeyIndex);
            header.HeaderStream.Seek(0, SeekOrigin.Begin);
            header.HeaderStream.CopyTo(toStream);

            // Besides the end of the input, the loop also stops if either stream can no longer be
            // read or written.
            while (finalStreamToBeCrypt.CanRead && toStream.CanWrite && (length = finalStreamToBeCrypt.Read(inBuffer, 0, bufferLength)) > 0)
            {
                var output = cryptCipher.ProcessBytes(inBuffer, 0, length);
                if (output != null)
                    toStream.Write(output, 0, output.Length);
            }

            var fin = cryptCipher.DoFinal();
            toStream.Write(fin, 0, fin.Length);

            // Only what PreCrypto produced is disposed; the caller owns the input and output
            // streams.
            customStream?.Dispose();
            customResult?.Dispose();
        }

        /// <summary>
        /// Runs ReencryptWithNewKey on the thread pool and completes when it finishes.
        /// </summary>
        public Task ReencryptWithNewKeyAsync(byte[] decKey, byte[] encKey, SecureStream inSecureStream, Stream toStream) =>
            Task.Run(async () => await ReencryptWithNewKey(decKey, encKey, inSecureStream, toStream));

        /// <summary>
        /// Builds AES in CBC mode with PKCS7 padding. With an IV, the cipher is initialised with
        /// both key and IV, and a CBC IV must be 16 bytes. Without one, only the key is passed, as
        /// in EncryptAes, DecryptAes and ReencryptWithNewKey.
        /// </summary>
        public Org.BouncyCastle.Crypto.BufferedBlockCipher CreateAesCipher(byte[] key, bool forEncryption, byte[] iv = null)
        {
            var engine = new Org.BouncyCastle.Crypto.Engines.AesEngine();
            var cbcBlockCipher = new Org.BouncyCastle.Crypto.Modes.CbcBlockCipher(engine);
            var cipher = new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(cbcBlockCipher, new Org.BouncyCastle.Crypto.Paddings.Pkcs7Padding());
            if (iv != null)
            {
                var parameters = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), iv);
                cipher.Init(forEncryption, parameters);
            }
            else
                cipher.Init(forEncryption, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));

            return cipher;
        }

        /// <summary>
        /// RSA with PKCS#1 v1.5 padding; the input is a single block as long as the key's modulus.
        /// </summary>
        public byte[] DecryptRsa(Org.BouncyCastle.Crypto.AsymmetricKeyParameter privateKey, byte[] input)
        {
            var engine = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
            engine.Init(false, privateKey);
            return engine.ProcessBlock(input, 0, input.Length);
        }

        /// <summary>
        /// Encrypts a single PKCS#1 v1.5 block, so with a 2048-bit key the input can be at most 256
        /// - 11 = 245 bytes.
        /// </summary>
        public byte[] EncryptRsa(Org.BouncyCastle.Crypto.AsymmetricKeyParameter publicKey, byte[] input)
        {
            var engine = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
            engine.Init(true, publicKey);
            return engine.ProcessBlock(input, 0, input.Length);
        }

        /// <summary>
        /// The flush pushes text buffered in PemWriter into the StringWriter before it is read.
        /// </summary>
        public string ConvertRsaKeyToString(Org.BouncyCastle.Crypto.AsymmetricKeyParameter key)
        {
            StringWriter stringWriter = new StringWriter();
            Org.BouncyCastle.OpenSsl.PemWriter pemWriter = new Org.BouncyCastle.OpenSsl.PemWriter(stringWriter);
            pemWriter.WriteObject(key);
            pemWriter.Writer.Flush();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Derives the per-file, per-device key as the MD5 hex of the file name, the Udid and the
        /// base key, concatenated in that order; the 32-character result is exactly what
        /// AesKeyFromString accepts.
        /// </summary>
        public Task<string> CreateContentUniqueDeviceKey(string basename, string privateKey)
        {
            var udid = this.deviceInfo.Udid;
            return Task.FromResult(MD5.Hash(basename + udid + privateKey));
        }

        /// <summary>
        /// Same derivation with userLogin inserted between the Udid and the base key, so it yields
        /// a different key from CreateContentUniqueDeviceKey for the same file.
        /// </summary>
        public Task<string> CreateOldContentUniqueDeviceKey(string basename, string privateKey, string userLogin)
        {
            var udid = this.deviceInfo.Udid;
            return Task.FromResult(MD5.Hash(basename + udid + userLogin + privateKey));
        }

        /// <summary>
        /// Decrypts edition content into target on the thread pool with key MD5(editionId + base
        /// key). The int is concatenated as decimal text, so edition 42 hashes "42" followed by the
        /// key string.
        /// </summary>
        public Task OpenSunflowerContent(Stream zipStream, Stream target, int editionId) =>
            Task.Run(() =>
            {
                using (SecureStream inSecureStream = new SecureStream(zipStream, true, true))
                {
                    var masterKey = SecureKeys.CorrectKey(inSecureStream.Header.KeyIndex);
                    var finalKey = MD5.Hash(editionId + masterKey);

                    var finalKeyForCipher = AesKeyFromString(finalKey);
                    SetupCipher(inSecureStream, finalKeyForCipher);
                    inSecureStream.CopyTo(target);
                }
            });

        /// <summary>
        /// Turns edition-keyed content into device-keyed content: it decrypts with MD5(editionId +
        /// base key) and re-encrypts with the key CreateContentUniqueDeviceKey gives for the file
        /// name. The header's key index is kept so that Open(string) can rebuild the key.
        /// </summary>
        public async Task ReencryptSunflowerContent(Stream zipStream, Stream targetStream, int editionId, string filename)
        {
            var onlyFilename = Path.GetFileName(filename);

            using (SecureStream inSecureStream = new SecureStream(zipStream, true, true))
            {
                var secureKey = SecureKeys.CorrectKey(inSecureStream.Header.KeyIndex);
                // The edition key must be computed from the base key before secureKey is
                // overwritten with the device key below.
                var finalKey = MD5.Hash(editionId + secureKey);

                secureKey = await CreateContentUniqueDeviceKey(onlyFilename, secureKey);

                var finalKeyForCipher = AesKeyFromString(finalKey);
                var userKeyForCipher = AesKeyFromString(secureKey);

                await ReencryptWithNewKeyAsync(finalKeyForCipher, userKeyForCipher, inSecureStream, targetStream).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Re-encrypts a file in place. The file is renamed to "&lt;name&gt;.data" and re-encrypted
        /// into "&lt;name&gt;.processing"; then the .data file is deleted and .processing is
        /// renamed back to the original name. A missing file returns without action, and if
        /// re-encryption throws, the .data and .processing files are left behind.
        /// </summary>
        public async Task ReencryptSunflowerContent(string path, int editionId)
        {
            string originalFileName = Path.GetFileName(path);
            string sourceFileName = $"{originalFileName}.data";
            string tempFileName = $"{originalFileName}.processing";

            string tempPath = path.Replace(originalFileName, tempFileName);
            string sourcePath = path.Replace(originalFileName, sourceFileName);
            if (!await fileSystem.File.Exists(path))
                return;

            // Rename takes only the new file name, and sourcePath is built in the same directory.
            await fileSystem.File.Rename(path, sourceFileName);

            using (var streamTemp = await fileSystem.File.OpenWrite(sourcePath))
            using (var finalStream = await fileSystem.File.Create(tempPath))
                await ReencryptSunflowerContent(streamTemp, finalStream, editionId, originalFileName).ConfigureAwait(false);

            await fileSystem.File.Delete(sourcePath).ConfigureAwait(false);
            await fileSystem.File.Rename(tempPath, originalFileName);
        }
    }
}
