/*
 * The start: loads the workspace preferences, applies each mode=, browser=, folder= and
 * auxiliary= argument to them, imports every other argument as a script file and prints its text
 * on standard output, then saves the preferences and prints them as JSON on standard error.
 */
using System.Text.Json;

namespace AIHandwritingPrompt.Windows;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        var preferences = WorkspacePreferences.Load();
        var exitCode = 0;
        foreach (var argument in args)
        {
            var split = argument.IndexOf('=');
            var value = argument[(split + 1)..];
            try
            {
                switch (split > 0 ? argument[..split] : "")
                {
                    case "mode": preferences.Mode = value; break;
                    case "browser": preferences.BrowserAddress = value; break;
                    case "folder": preferences.FolderPath = value; break;
                    case "auxiliary": preferences.AuxiliaryOpen = bool.TryParse(value, out var open) ? open : throw new FormatException("auxiliary 只能是 true 或 false。"); break;
                    default: Console.WriteLine(ScriptFileImporter.Read(argument).Text); break;
                }
            }
            catch (Exception error) { Console.Error.WriteLine($"{argument}: {error.Message}"); exitCode = 1; }
        }
        preferences.Save();
        Console.Error.WriteLine(JsonSerializer.Serialize(preferences));
        return exitCode;
    }
}
