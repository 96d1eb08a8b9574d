/*
 * Keeps workspace preferences as JSON in one file under the user's application data folder, which
 * Load reads and Save overwrites.
 */
using System.IO;
using System.Text.Json;

namespace AIHandwritingPrompt.Windows;

sealed class WorkspacePreferences
{
    public string Mode { get; set; } = "writing";
    public string? BrowserAddress { get; set; }
    public string? FolderPath { get; set; }
    public bool AuxiliaryOpen { get; set; }

    private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AIHandwritingPrompt", "workspace-preferences.json");
    /// <summary>
    /// Any failure, such as a missing or malformed file, returns default preferences instead of
    /// throwing.
    /// </summary>
    public static WorkspacePreferences Load() { try { return JsonSerializer.Deserialize<WorkspacePreferences>(File.ReadAllText(FilePath)) ?? new WorkspacePreferences(); } catch { return new(); } }
    public void Save() { Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!); File.WriteAllText(FilePath, JsonSerializer.Serialize(this)); }
}
