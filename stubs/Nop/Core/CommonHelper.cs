// Stand-in for nopCommerce's Nop.Core.CommonHelper: the string helpers the plug-in and the stand-in services call.
using System.Security.Cryptography;

namespace Nop.Core;

/// <summary>
/// Represents a common helper
/// </summary>
public static partial class CommonHelper
{
    /// <summary>
    /// Cuts a string to the maximum length (null stays null)
    /// </summary>
    /// <param name="str">Input string</param>
    /// <param name="maxLength">Maximum length</param>
    /// <returns>Input string if its length is OK, otherwise the cut string</returns>
    public static string EnsureMaximumLength(string str, int maxLength)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
            return str;

        return str[..maxLength];
    }

    /// <summary>
    /// Generates a random digit code
    /// </summary>
    /// <param name="length">Length</param>
    /// <returns>Result string</returns>
    public static string GenerateRandomDigitCode(int length)
    {
        var chars = new char[length];
        for (var i = 0; i < length; i++)
            chars[i] = (char)('0' + RandomNumberGenerator.GetInt32(10));

        return new string(chars);
    }
}
