using System;
using System.IO;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto;

namespace CyriLia.Framework.Security
{
	/// <summary>
	/// Adds AES, RSA and protected-file helpers on top of ICryptoServiceBase.
	/// </summary>
	public interface ICryptoService : ICryptoServiceBase
	{
		/// <summary>
		/// Optional factory that yields a stream result for use ahead of a crypto step; it may be
		/// unset.
		/// </summary>
		Func<ICustomStreamResult> PreCrypto { get; set; }

		/// <summary>
		/// Passing a null iv leaves the choice of IV to the implementation.
		/// </summary>
		BufferedBlockCipher CreateAesCipher(byte[] key, bool forEncryption, byte[] iv = null);

		Task<bool> IsSecureFile(string path);
		/// <summary>
		/// Decrypts with decKey and writes the content encrypted under encKey into toStream.
		/// </summary>
		Task ReencryptWithNewKey(byte[] decKey, byte[] encKey, SecureStream inSecureStream, Stream toStream);
		/// <summary>
		/// Async counterpart of ReencryptWithNewKey with the same arguments.
		/// </summary>
		Task ReencryptWithNewKeyAsync(byte[] decKey, byte[] encKey, SecureStream inSecureStream, Stream toStream);

		AsymmetricKeyParameter LoadRsaPublicKey(TextReader inputStream);
		AsymmetricKeyParameter LoadRsaPrivateKey(TextReader inputStream);
		AsymmetricCipherKeyPair GenerateRsaKeys();

		/// <summary>
		/// Derives a raw AES key from its string form for the byte-key methods.
		/// </summary>
		byte[] AesKeyFromString(string key);

		/// <summary>
		///  Encrypt with the specified AES key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="input">Input.</param>
		/// <param name="toStream">To stream.</param>
		Stream EncryptAes(byte[] key, Stream input, Stream toStream = null);

		/// <summary>
		/// Open the specified path with the first available key.
		/// </summary>
		/// <param name="path">Path.</param>
		Task<Stream> Open(string path);

		/// <summary>
		/// Open the specified stream with the first available key.
		/// </summary>
		/// <param name="stream">Stream.</param>
		Task<Stream> Open(Stream stream);

		/// <summary>
		/// Decrypt with the specified AES key, the content must be already Base64 decoded.
		/// </summary>
		/// <returns>Decrypted stream</returns>
		/// <param name="key">encoded AES key</param>
		/// <param name="encodedInput">Already Base64 decoded.</param>
		/// <param name="autoCloseInputStream">If set to <c>true</c> auto close input stream.</param>
		Stream DecryptAes(byte[] key, Stream encodedInput, bool autoCloseInputStream = true);

		/// <summary>
		/// Async counterpart of DecryptAes; input must already be Base64 decoded.
		/// </summary>
		Task<Stream> DecryptAesAsync(byte[] key, Stream encodedInput, bool autoCloseInputStream = true);
		byte[] DecryptRsa(AsymmetricKeyParameter privateKey, byte[] input);
		byte[] EncryptRsa(AsymmetricKeyParameter publicKey, byte[] input);

		string ConvertRsaKeyToString(AsymmetricKeyParameter key);

		/// <summary>
		/// Builds a per-device key for the content named by basename, using privateKey.
		/// </summary>
		Task<string> CreateContentUniqueDeviceKey(string basename, string privateKey);
	}
}
