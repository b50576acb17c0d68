// Stand-in for the OTTO Market partner API: HS256 JSON web tokens issued by the token endpoint and checked on every call.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace OttoMarket;

/// <summary>Creates and reads HS256 signed JSON web tokens</summary>
public static class Jwt
{
    /// <summary>Creates a signed token from its payload</summary>
    public static string Create(JsonObject payload, byte[] key)
    {
        var header = Encode(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
        var body = Encode(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        var signature = Encode(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes($"{header}.{body}")));

        return $"{header}.{body}.{signature}";
    }

    /// <summary>Reads the payload of a token whose signature is right and which has not expired; null otherwise</summary>
    public static JsonObject Read(string token, byte[] key)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 })
            return null;

        try
        {
            var expected = HMACSHA256.HashData(key, Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}"));
            if (!CryptographicOperations.FixedTimeEquals(expected, Decode(parts[2])))
                return null;

            var payload = JsonNode.Parse(Decode(parts[1])) as JsonObject;
            var exp = payload?["exp"]?.GetValue<long>() ?? 0;

            return exp > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload : null;
        }
        catch (Exception exception) when (exception is FormatException or InvalidOperationException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>Base64url without padding</summary>
    public static string Encode(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>Decodes base64url</summary>
    public static byte[] Decode(string text)
    {
        var value = text.Replace('-', '+').Replace('_', '/');

        return Convert.FromBase64String(value.PadRight(value.Length + (4 - value.Length % 4) % 4, '='));
    }
}
