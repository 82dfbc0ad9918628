/*
 * Writes diagnostic text files under a logs folder in app data, appending timestamped entries to
 * named logs and overwriting marker files. All writes share one lock and swallow every exception,
 * so logging cannot crash the caller.
 */
namespace Biometric.Mobile.Presentation.Shared;

public static class GlobalExceptionLogger
{
    static string BaseDir =>
        Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "logs");

    static string FilePath(string name) =>
        Path.Combine(BaseDir, name + ".log");

    /// <summary>
    /// Must run before any write, since writes into a missing directory fail and are silently
    /// dropped.
    /// </summary>
    public static void Init()
    {
        Directory.CreateDirectory(BaseDir);

        Touch("exceptions_wired");
    }

    public static void Touch(string name)
    {
        // Touch("exceptions_wired") overwrites logs/exceptions_wired.touch.log with the current
        // UTC time in round-trip ISO 8601 form.
        SafeWrite(FilePath(name + ".touch"), DateTime.UtcNow.ToString("O"));
    }

    public static void Log(string name, string text)
    {
        SafeAppend(FilePath(name), $"[{DateTime.UtcNow:O}] {text}{Environment.NewLine}");
    }

    public static void Log(string name, Exception ex, string? ctx = null)
    {
        SafeAppend(FilePath(name), $"[{DateTime.UtcNow:O}] {ctx}\n{ex}\n");
    }

    // Для first-chance
    public static void LogFirstChance(Exception ex)
    {
        SafeAppend(FilePath("first_chance"), $"[{DateTime.UtcNow:O}] {ex}\n");
    }

    private static readonly object _sync = new();

    private static void SafeWrite(string path, string content)
    {
        try
        {
            lock (_sync)
            {
                File.WriteAllText(path, content);
            }
        }
        catch
        {
        }
    }

    private static void SafeAppend(string path, string content)
    {
        try
        {
            lock (_sync)
            {
                File.AppendAllText(path, content);
            }
        }
        catch
        {
        }
    }
}
