// Stand-in for the agent's plugin contracts: the interfaces through which the controller calls the other plugins.
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Deployment;

namespace Torritix.SupportAssist.Client.AgentContracts;

public interface IController
{
    Task<EServiceType> GetServiceTypeAsync();
    Task NotifyAsync(BaseCommand eventMessage);
    Task NotifyAsync(MessageResponse eventMessage);
}

public interface ISupportAssistPluginType { }

public interface ICentralDataStore
{
    Task<InstallDetails> GetInstallDetailsAsync();
    Task<EProjectType> GetSubClientTypeAsync();
    Task SaveProxyAsync(Proxy proxy);
    Task<Proxy?> GetProxyAsync();
    Task<string?> GetAppSettingsValueAsync(EAppSetting setting);
    Task SaveAppSettingValueAsync(EAppSetting setting, string value, bool encrypt);
    Task<string?> GetDeploymentDetailsAsync(EAppSetting setting);
    Task SaveDeploymentDetailsAsync(EAppSetting setting, string value, bool encrypt);
}

public interface IUIPlugin
{
    Task<string> GetLaunchArgumentsAsync(ClientRequest request);
    Task SaveAndUploadMicroSurveyDetailsAsync(string clickFeedClick, string sessionId, string rating, string feedback);
}

public interface INotificationManager
{
    Task ProcessCancelBtnClickAsync(string queueId);
    Task ProcessNotificationClickWithoutUIAsync(string queueId);
}

public interface ISharedPlugin
{
    Task<DeploymentStatus> ApplyDeploymentSettingsAsync(MstDeploymentSettings settings, EDeploymentMode mode);
    Task HandleSubClientChangeAsync(DeploymentStatus status);
    Task<bool> IsAutoUpgradeAllowedAsync();
}

public interface IServiceConfigurationMsp
{
    Task<bool> IsServiceStartCompleteAsync();
}

public interface ISelfDiagnosis
{
    Dictionary<string, bool> SupportAssistServicesStatusCheck();
}
