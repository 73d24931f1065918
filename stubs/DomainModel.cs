// Stand-in for the maker's domain model: the request, proxy, settings and deployment types the plugin exchanges.
namespace Torritix.SupportAssist.Client.DomainModel
{
    public class ClientRequest
    {
        public string? RequestType { get; set; }
        public List<Arguments> RequestArguments { get; set; } = new();
        public List<Arguments>? Response { get; set; }
    }

    public class Arguments
    {
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";
    }

    public class Proxy
    {
        public string? ConnectionType { get; set; }
        public string? ProxyAddress { get; set; }
        public string? ProxyPort { get; set; }
        public string? ProxyDomain { get; set; }
        public string? ProxyUserName { get; set; }
        public string? ProxySecretCode { get; set; }
        public EProxyOption ProxyOption { get; set; }
        public string? ModifiedTime { get; set; }
    }

    public enum EProxyOption { None, User }

    public enum EAppSetting { PrivacyConsent, CanSkipRevocationCheck, MstDataDecryptionFailed, UploadDebugLogOnMstDeploymentFailed, IsUIOpen, AcceptInstallUpdate }

    public enum EProjectType { Consumer, CommandCenter }

    public class InstallDetails
    {
        public string ProgramDataDir { get; set; } = "";
        public EProjectType ProjectType { get; set; }
    }

    public enum EAgentEvents { SERVICE_START_COMPLETE }

    public enum ERegistryKey { IsDeployed, MstPresent, SARMKey, SARMIv }

    public enum EServiceType { Both }

    public class BaseCommand { }

    public class MessageResponse { }
}

namespace Torritix.SupportAssist.Client.DomainModel.AddLogger
{
    public class InstallationStateInfo
    {
        public string StatusCode { get; set; } = "";
        public string Time { get; set; } = "";
    }

    public enum LogOwners { Installer, FIPS }

    public enum SystemStateLogLevel { Critical, Informational }
}

namespace Torritix.SupportAssist.Client.DomainModel.Deployment
{
    public class DeploymentConfiguration
    {
        public string? DeploymentKey { get; set; }
        public string? Configuration { get; set; }
    }

    public class MstDeploymentSettings : Dictionary<string, string> { }

    public enum EDeploymentMode { SaveOnly }

    public class DeploymentStatus
    {
        public bool IsDeployed { get; set; }
    }
}
