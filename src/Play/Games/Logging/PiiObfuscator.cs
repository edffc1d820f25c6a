using System;
using System.Security.Cryptography;
using System.Text;

namespace Google.Play.Games.Logging;

/// <summary>
/// Hides personal data in log messages, yet gives the same text for the same input, so that lines can be matched.
/// </summary>
internal static class PiiObfuscator
{
    private const int DigestLength = 8;

    internal static string Obfuscate(string text)
    {
        if (text.Length == 0)
        {
            return text;
        }

        var digest = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        return digest[..DigestLength];
    }
}
