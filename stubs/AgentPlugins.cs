// Stand-ins for the agent's other plugins, each keeping its state in the data folder, and the host's loading of them.
using System.Diagnostics;
using System.Text.Json;
using Torritix.Client.Framework;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Stubs;

namespace Torritix.SupportAssist.Client.Plugins;

public static class StandInHost
{
    public static Agent CreateAgent(string serviceName)
    {
        var agent = new Agent(serviceName);
        var store = new CentralDataStore();
        agent.Plugins.AddRange([store, new UIPlugin(), new NotificationManager(), new SharedPlugin(store), new ServiceConfigurationMsp(agent), new SelfDiagnosis(serviceName)]);
        return agent;
    }
}

public class CentralDataStore : ICentralDataStore
{
    public const string StoreFile = "CentralDataStore.json";

    private static EProjectType ProjectType => Enum.TryParse(Get("ProjectType"), out EProjectType type) ? type : EProjectType.Consumer;

    public Task<InstallDetails> GetInstallDetailsAsync() => Task.FromResult(new InstallDetails { ProgramDataDir = StubData.Folder, ProjectType = ProjectType });
    public Task<EProjectType> GetSubClientTypeAsync() => Task.FromResult(ProjectType);
    public Task SaveProxyAsync(Proxy proxy) => Set("Proxy", JsonSerializer.Serialize(proxy));
    public Task<Proxy?> GetProxyAsync() => Task.FromResult(Get("Proxy") is { } json ? JsonSerializer.Deserialize<Proxy>(json) : null);
    public Task<string?> GetAppSettingsValueAsync(EAppSetting setting) => Task.FromResult(Get("AppSetting." + setting));
    public Task SaveAppSettingValueAsync(EAppSetting setting, string value, bool encrypt) => Set("AppSetting." + setting, value);
    public Task<string?> GetDeploymentDetailsAsync(EAppSetting setting) => Task.FromResult(Get("Deployment." + setting));
    public Task SaveDeploymentDetailsAsync(EAppSetting setting, string value, bool encrypt) => Set("Deployment." + setting, value);

    private static string? Get(string key) => StubData.ReadMap(StoreFile).GetValueOrDefault(key);

    private static Task Set(string key, string value)
    {
        StubData.UpdateMap(StoreFile, map => map[key] = value);
        return Task.CompletedTask;
    }
}

public class UIPlugin : IUIPlugin
{
    public Task<string> GetLaunchArgumentsAsync(ClientRequest request) => Task.FromResult(StubData.ReadText("LaunchArguments.txt"));

    public Task SaveAndUploadMicroSurveyDetailsAsync(string clickFeedClick, string sessionId, string rating, string feedback)
    {
        StubData.Append("MicroSurvey.txt", JsonSerializer.Serialize(new { clickFeedClick, sessionId, rating, feedback }));
        return Task.CompletedTask;
    }
}

public class NotificationManager : INotificationManager
{
    public Task ProcessCancelBtnClickAsync(string queueId) => Record("Cancel " + queueId);
    public Task ProcessNotificationClickWithoutUIAsync(string queueId) => Record("Click " + queueId);

    private static Task Record(string line)
    {
        StubData.Append("Notifications.txt", line);
        return Task.CompletedTask;
    }
}

public class SharedPlugin(ICentralDataStore store) : ISharedPlugin
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(SharedPlugin));

    public async Task<DeploymentStatus> ApplyDeploymentSettingsAsync(MstDeploymentSettings settings, EDeploymentMode mode)
    {
        var status = new DeploymentStatus();
        foreach (var (name, value) in settings)
        {
            if (Enum.TryParse(name, out EAppSetting setting) && setting.ToString() == name)
            {
                await store.SaveDeploymentDetailsAsync(setting, value, encrypt: false);
                status.IsDeployed = true;
            }
        }
        return status;
    }

    public Task HandleSubClientChangeAsync(DeploymentStatus status)
    {
        Logger.Info($"Sub-client change, deployed: {status.IsDeployed}");
        return Task.CompletedTask;
    }

    public async Task<bool> IsAutoUpgradeAllowedAsync() => await store.GetAppSettingsValueAsync(EAppSetting.AcceptInstallUpdate) != "False";
}

public class ServiceConfigurationMsp : IServiceConfigurationMsp
{
    private volatile bool _started;

    public ServiceConfigurationMsp(IAgent agent) =>
        agent.RegisterForEvent(EAgentEvents.SERVICE_START_COMPLETE.ToString(), (_, _) => _started = true);

    public Task<bool> IsServiceStartCompleteAsync() => Task.FromResult(_started);
}

public class SelfDiagnosis(params string[] services) : ISelfDiagnosis
{
    public Dictionary<string, bool> SupportAssistServicesStatusCheck() =>
        services.ToDictionary(name => name, name => Process.GetProcessesByName(name).Length > 0);
}
