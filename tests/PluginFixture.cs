/*
 * Starts the controller plugin once for every test in the "plugin" collection and gives tests
 * helpers to talk to its named pipe and to edit the data folder it reads. The constructor sets
 * ProgramData and writes the store file before starting the plugin, because the plugin reads them
 * when it starts. Send opens a new pipe connection for each message, and Request wraps it with a
 * serialized ClientRequest. SetStore and the other file helpers work on the same shared folder, so
 * a change one test leaves behind is seen by later tests.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Torritix.Client.Framework;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.Plugins;

namespace Torritix.SupportAssist.Client.Plugin.Controller.Tests;

// The plugin started once on the stand-in agent, as the host joins it (a commercial install), and a pipe client.
[CollectionDefinition(Name)]
public sealed class PluginFixture : ICollectionFixture<PluginFixture>
{
    public const string Name = "plugin";
    /// <summary>
    /// Static, so one temporary folder is created per test run and shared by every test.
    /// </summary>
    public static readonly string DataFolder = Directory.CreateTempSubdirectory("controller-tests").FullName;

    public Agent Agent { get; }
    public Controller Controller { get; }

    public PluginFixture()
    {
        Environment.SetEnvironmentVariable("ProgramData", DataFolder);
        // CommandCenter is the project type that HostTests expects to yield the commercial state
        // logger.
        File.WriteAllText(Path.Combine(DataFolder, CentralDataStore.StoreFile), """{"ProjectType":"CommandCenter"}""");
        Agent = StandInHost.CreateAgent(Process.GetCurrentProcess().ProcessName);
        Controller = new(Agent);
        Controller.OnStartPlugin();
    }

    /// <summary>
    /// ConnectAsync throws TimeoutException when no server accepts within connectTimeoutMs; the
    /// stop test passes 200 to poll quickly.
    /// </summary>
    public static async Task<byte[]?> Send(string message, int connectTimeoutMs = 10000)
    {
        using var pipe = new NamedPipeClientStream(".", CommunicationPipeServer.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(connectTimeoutMs);
        // Uses the server's own framing methods on both sides, so the client reads and writes
        // exactly as the server does.
        CommunicationPipeServer.WriteMessage(pipe, Encoding.UTF8.GetBytes(message));
        return await CommunicationPipeServer.ReadMessageAsync(pipe, CancellationToken.None);
    }

    public static async Task<string?> Request(string type, params (string Key, string Value)[] arguments)
    {
        var request = new ClientRequest { RequestType = type, RequestArguments = arguments.Select(a => new Arguments { Key = a.Key, Value = a.Value }).ToList() };
        // A null reply gives null instead of throwing on decoding.
        return await Send(JsonSerializer.Serialize(request)) is { } reply ? Encoding.UTF8.GetString(reply) : null;
    }

    public static void SetStore(string key, string value)
    {
        var path = Path.Combine(DataFolder, CentralDataStore.StoreFile);
        // The store must be a flat map of string values; a nested or numeric value makes this
        // deserialization throw.
        var map = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))!;
        map[key] = value;
        File.WriteAllText(path, JsonSerializer.Serialize(map));
    }

    public static string DataFile(string name) => File.ReadAllText(Path.Combine(DataFolder, name));

    public static string Encrypt(byte[] key, string text)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        // Aes.Create gives a random IV, so the same text encrypts differently each call; the
        // result is the IV followed by the CBC ciphertext, in Base64, and the key must be 16, 24
        // or 32 bytes.
        return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)]);
    }
}
