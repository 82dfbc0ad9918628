// Stand-in for the phone (host part only): the app's dialogs, printed and answered by the next input line.
using Biometric.Mobile.Core.Abstractions.Services;

namespace PhoneHost;

/// <summary>DisplayAlert never returns without a platform, so the app's dialogs come here. There is one reader of the
/// input: while a dialog waits, the next line given to PhoneSession.ExecuteAsync is its answer.</summary>
public sealed class ConsoleDialogService : IDialogService
{
    TaskCompletionSource<string>? _answer;
    public string? Question { get; private set; }
    public bool IsWaiting => _answer != null;

    public Task ShowOkDialog(string header, string message, string ok) => Ask($"{header}: {message} [{ok}]");

    public async Task<bool> ShowYesNoDialog(string header, string message, string yes, string no) =>
        (await Ask($"{header}: {message} [{yes} = y / {no} = n]")).Trim().ToLowerInvariant() is var a && (a is "y" or "yes" || a == yes.ToLowerInvariant());

    Task<string> Ask(string question)
    {
        HeadlessPlatform.Out.WriteLine($"[dialog] {question}");
        Question = question;
        return (_answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously)).Task;
    }

    /// <summary>Gives the waiting dialog its answer; false when no dialog is waiting.</summary>
    public bool TryAnswer(string line)
    {
        if (_answer is not { } answer) return false;
        (_answer, Question) = (null, null);
        answer.SetResult(line);
        return true;
    }
}
