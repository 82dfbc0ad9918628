// Stand-in for the phone (host part only): reads commands from stdin (a person or a script) and prints the screen after each.
using PhoneHost;

using var session = PhoneSession.Start();
Console.WriteLine(PhoneSession.Help);
Console.WriteLine(session.Render());
while (Console.ReadLine() is { } line)
{
    if (Console.IsInputRedirected) Console.WriteLine($"> {line}");
    if (line.Trim() == "quit" && !session.Dialogs.IsWaiting) break;
    try { await session.ExecuteAsync(line); }
    catch (Exception e) { Console.WriteLine($"[error] {e.Message}"); }
    Console.WriteLine(session.Render());
}
