/*
 * Tests for WorkspacePreferences and the start that sets them: a save is loaded back whole, a
 * malformed file loads as defaults, and the start goes on past a bad argument.
 * XDG_CONFIG_HOME points at a temporary folder so no real settings are touched.
 */
using System.IO;
using Xunit;

namespace AIHandwritingPrompt.Windows;

public class WorkspacePreferencesTests
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public WorkspacePreferencesTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);

    [Fact]
    public void SavedPreferencesLoadBack()
    {
        new WorkspacePreferences { Mode = "reading", BrowserAddress = "https://example.org", FolderPath = "/scripts", AuxiliaryOpen = true }.Save();
        var loaded = WorkspacePreferences.Load();
        Assert.Equal(("reading", "https://example.org", "/scripts", true), (loaded.Mode, loaded.BrowserAddress, loaded.FolderPath, loaded.AuxiliaryOpen));
    }

    [Fact]
    public void MalformedFileLoadsDefaults()
    {
        new WorkspacePreferences { Mode = "reading" }.Save();
        File.WriteAllText(Path.Combine(folder, "AIHandwritingPrompt", "workspace-preferences.json"), "{ not json");
        Assert.Equal("writing", WorkspacePreferences.Load().Mode);
    }

    [Fact]
    public void StartReportsBadArgumentsAndRunsTheRest()
    {
        var script = Path.Combine(folder, "script.txt");
        File.WriteAllText(script, "台词");
        var (output, error, stdout, stderr) = (new StringWriter(), new StringWriter(), Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(error);
        var exitCode = typeof(Program).Assembly.EntryPoint!.Invoke(null, [new[] { "auxiliary=maybe", "missing.txt", "mode=reading", script }]);
        Console.SetOut(stdout);
        Console.SetError(stderr);
        Assert.Equal((1, "台词\n", "reading"), (exitCode, output.ToString().ReplaceLineEndings("\n"), WorkspacePreferences.Load().Mode));
        Assert.StartsWith("auxiliary=maybe: ", error.ToString());
        Assert.Contains("missing.txt: ", error.ToString());
    }
}
