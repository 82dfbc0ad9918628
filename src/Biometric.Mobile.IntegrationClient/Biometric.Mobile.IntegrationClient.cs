namespace Biometric.Mobile.IntegrationClient;

/// <summary>
/// Contains extension methods for the biometric mobile client.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Encodes the string value to Base64 format.
    /// </summary>
    /// <param name="value">The string value to encode.</param>
    /// <returns>The Base64 encoded string.</returns>
    public static string ToBase64String(this string value)
    {
        // UTF-8 maps each character to 1 to 4 bytes, and Base64 emits 4 chars per 3 bytes, so "é"
        // (2 bytes) becomes "w6k=".
        return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
    }
}
