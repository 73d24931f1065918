// Stand-in for the maker's utilities: folders, task and JSON helpers, installer states, the registry (a JSON file in
// the data folder), the UI launcher (no UWP host here: it logs the activation), and the state loggers.
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.SupportAssist.Client.DomainModel.AddLogger;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Stubs;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    public enum EFeaurePath { PipeAck }

    public static class FolderPath
    {
        public static string GetFolderPath(EFeaurePath feature, string dir) => Directory.CreateDirectory(Path.Combine(dir, feature.ToString())).FullName;
    }

    public static class AsyncExtensions
    {
        public static T GetAsyncResult<T>(this Task<T> task) => task.GetAwaiter().GetResult();
        public static void GetAsyncResult(this Task task) => task.GetAwaiter().GetResult();
    }

    public static class JsonSerializerOptionsUtility
    {
        public static JsonSerializerOptions JsonSerializeConverterOptions() =>
            new() { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };
    }

    public static class JsonExtensions
    {
        public static JsonSerializerOptions GetDefaultSerializerOptions() => JsonSerializerOptionsUtility.JsonSerializeConverterOptions();

        public static bool TryDeserializeJson<T>(this string json, out T? value, JsonSerializerOptions options)
        {
            try
            {
                value = JsonSerializer.Deserialize<T>(json, options);
                return true;
            }
            catch (JsonException)
            {
                value = default;
                return false;
            }
        }
    }

    public static class ExtensionUtility
    {
        public static bool GetBoolValueFromString(string? value) => bool.TryParse(value, out var result) && result;
    }

    public static class DateTimeExtensions
    {
        public static long ToUnixTimeStamp(this DateTime time) => new DateTimeOffset(time).ToUnixTimeSeconds();
    }

    public class InstallerStatus
    {
        public string StatusCode { get; init; } = "";
        public string StatusMessage { get; init; } = "";
    }

    public static class InstallerConstants
    {
        public static readonly InstallerStatus MstDataDecryptionFailed = new() { StatusCode = "MST_DATA_DECRYPTION_FAILED", StatusMessage = "MST data decryption failed" };
        public static readonly InstallerStatus FipsEnabled = new() { StatusCode = "FIPS_ENABLED", StatusMessage = "FIPS mode is enabled" };
    }

    public class RegistryUtility : IRegistryUtility
    {
        private const string StoreFile = "Registry.json";
        private const string FipsFlag = "/proc/sys/crypto/fips_enabled";

        public string? GetPropertyValue(string name) => StubData.ReadMap(StoreFile).GetValueOrDefault(name);
        public void SetPropertyValue(string name, string value) => StubData.UpdateMap(StoreFile, map => map[name] = value);
        public void DeleteValue(string name) => StubData.UpdateMap(StoreFile, map => map.Remove(name));
        public bool IsFipsEnabled() => File.Exists(FipsFlag) && File.ReadAllText(FipsFlag).Trim() == "1";
    }

    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceWindowLauncher));

        public void LaunchUWP(string packageFamilyName, string applicationId, string arguments) =>
            Logger.Info($"Launch {packageFamilyName}!{applicationId} {arguments}");
    }

    public class ApplicationUtility : IApplicationUtility { }

    public class DllImports : IDllImports { }
}

namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    public interface IRegistryUtility
    {
        string? GetPropertyValue(string name);
        void SetPropertyValue(string name, string value);
        void DeleteValue(string name);
        bool IsFipsEnabled();
    }

    public interface IServiceWindowLauncher
    {
        void LaunchUWP(string packageFamilyName, string applicationId, string arguments);
    }

    public interface IApplicationUtility { }

    public interface IDllImports { }
}

namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    public interface ISystemStateLogger
    {
        void LogInstallerState(string state, LogOwners owner, SystemStateLogLevel level);
    }

    public class ConsumerStateLogger : ISystemStateLogger
    {
        private const string LogFile = "StateLog.txt";

        public void LogInstallerState(string state, LogOwners owner, SystemStateLogLevel level) =>
            StubData.Append(LogFile, $"{GetType().Name} {owner} {level} {state}");
    }

    public class CommercialStateLogger : ConsumerStateLogger { }
}

namespace Torritix.SupportAssist.Client.Utilities.GPO
{
    public interface IGpoRegistryReader { }

    public class GpoRegistryReader : IGpoRegistryReader { }
}
