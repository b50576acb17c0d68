// Stand-in for nopCommerce's Nop.Services.Security.IEncryptionService: salts, password hashes and
// text encryption as the plug-in's customer creation calls them.
namespace Nop.Services.Security;

/// <summary>
/// Encryption service
/// </summary>
public partial interface IEncryptionService
{
    /// <summary>Creates a random salt key of the given byte size (Base64)</summary>
    string CreateSaltKey(int size);

    /// <summary>Creates a password hash with the salt and the hash algorithm name (e.g. SHA512)</summary>
    string CreatePasswordHash(string password, string saltkey, string passwordFormat);

    /// <summary>Encrypts the text (reversible)</summary>
    string EncryptText(string plainText, string encryptionPrivateKey = "");
}
