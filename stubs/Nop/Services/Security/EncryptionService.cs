// Stand-in for nopCommerce's Nop.Services.Security.EncryptionService: random salts, hashes by algorithm
// name, and AES encryption with the stand-in's key.
using System.Security.Cryptography;
using System.Text;

namespace Nop.Services.Security;

/// <summary>
/// Encryption service
/// </summary>
public partial class EncryptionService : IEncryptionService
{
    #region Constants

    /// <summary>
    /// The stand-in's encryption key, used when no key is passed (nopCommerce keeps one per installation)
    /// </summary>
    protected const string DefaultEncryptionKey = "nop-standin-encryption-key-0001";

    #endregion

    #region Methods

    /// <summary>
    /// Creates a random salt key
    /// </summary>
    /// <param name="size">Number of random bytes</param>
    /// <returns>Base64 text of the bytes</returns>
    public virtual string CreateSaltKey(int size)
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));
    }

    /// <summary>
    /// Creates a password hash: the hex of the named algorithm's hash over password + salt
    /// </summary>
    /// <param name="password">Password</param>
    /// <param name="saltkey">Salt key</param>
    /// <param name="passwordFormat">Hash algorithm name: SHA1, SHA256, SHA384, SHA512 or MD5</param>
    public virtual string CreatePasswordHash(string password, string saltkey, string passwordFormat)
    {
        var data = Encoding.UTF8.GetBytes(string.Concat(password, saltkey));

        var hash = (passwordFormat ?? string.Empty).ToUpperInvariant() switch
        {
            "SHA1" => SHA1.HashData(data),
            "SHA256" => SHA256.HashData(data),
            "SHA384" => SHA384.HashData(data),
            "SHA512" => SHA512.HashData(data),
            "MD5" => MD5.HashData(data),
            _ => throw new ArgumentException($"Unknown hash algorithm '{passwordFormat}'", nameof(passwordFormat))
        };

        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Encrypts the text with AES (key derived from the given or the stand-in's key, random IV in front)
    /// </summary>
    /// <param name="plainText">Text to encrypt</param>
    /// <param name="encryptionPrivateKey">Key; empty for the stand-in's key</param>
    /// <returns>Base64 of IV and cipher text</returns>
    public virtual string EncryptText(string plainText, string encryptionPrivateKey = "")
    {
        if (string.IsNullOrEmpty(plainText))
            return plainText;

        if (string.IsNullOrEmpty(encryptionPrivateKey))
            encryptionPrivateKey = DefaultEncryptionKey;

        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(encryptionPrivateKey));
        aes.GenerateIV();

        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);

        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }

    #endregion
}
