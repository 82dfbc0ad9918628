using PhoneHost;

namespace Biometric.Mobile.Tests.Helpers;

/// <summary>
/// Starts the app on the phone stand-in with a fresh app-data folder.
/// </summary>
public static class App
{
    public static PhoneSession Start(out string appData, string? integrationUrl = null, TextWriter? output = null)
    {
        appData = Directory.CreateTempSubdirectory("biometric-app-").FullName;
        Environment.SetEnvironmentVariable("BIOMETRIC_INTEGRATION_URL", integrationUrl ?? "http://127.0.0.1:9/api/0/");
        return PhoneSession.Start(output ?? TextWriter.Null, appData);
    }

    /// <summary>
    /// Runs the commands one after another, then returns the screen.
    /// </summary>
    public static async Task<string> RunAsync(this PhoneSession session, params string[] commands)
    {
        foreach (var command in commands)
            await session.ExecuteAsync(command);
        return session.Render();
    }

    public static T Get<T>(this PhoneSession session) where T : notnull =>
        PhoneSession.Ui.Run(() => (T)session.Services.GetService(typeof(T))!).GetAwaiter().GetResult();
}
