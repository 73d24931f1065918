// Stand-in support: the data folder where every stand-in keeps its state (ProgramData, else ProgramData under temp).
using System.Text.Json;

namespace Torritix.SupportAssist.Client.Stubs;

internal static class StubData
{
    private static readonly object Sync = new();

    public static string Folder => Directory.CreateDirectory(
        Environment.GetEnvironmentVariable("ProgramData") is { Length: > 0 } folder ? folder : Path.Combine(Path.GetTempPath(), "ProgramData")).FullName;

    public static string ReadText(string file) => PathOf(file) is var path && File.Exists(path) ? File.ReadAllText(path) : "";

    public static void Append(string file, string line)
    {
        lock (Sync) File.AppendAllText(PathOf(file), line + Environment.NewLine);
    }

    public static Dictionary<string, string> ReadMap(string file)
    {
        lock (Sync) return ReadText(file) is { Length: > 0 } json ? JsonSerializer.Deserialize<Dictionary<string, string>>(json)! : new();
    }

    public static void UpdateMap(string file, Action<Dictionary<string, string>> change)
    {
        lock (Sync)
        {
            var map = ReadMap(file);
            change(map);
            File.WriteAllText(PathOf(file), JsonSerializer.Serialize(map));
        }
    }

    private static string PathOf(string file) => Path.Combine(Folder, file);
}
