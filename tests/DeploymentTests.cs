using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.Plugins;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.Controller.Tests;

[Collection(PluginFixture.Name)]
public class DeploymentTests(PluginFixture plugin)
{
    private static readonly RSA DeploymentKey = RSA.Create(2048);
    private readonly RegistryUtility _registry = new();
    private readonly CentralDataStore _store = new();

    [Fact]
    public async Task ValidateServerSignatureSignsTheAckDataWithTheKeyTheServerHashDecrypts()
    {
        using var serverKey = RSA.Create(2048);
        var data = PluginFixture.Encrypt(SHA256.HashData(Encoding.UTF8.GetBytes("hash-31")), serverKey.ExportRSAPrivateKeyPem());
        File.WriteAllLines(Path.Combine(FolderPath.GetFolderPath(EFeaurePath.PipeAck, PluginFixture.DataFolder), "data.txt"), [data, "next"]);
        var request = JsonSerializer.Serialize(new ClientRequest { RequestType = "ValidateServerSignature", RequestArguments = [new() { Key = "ServerHash", Value = "hash-31" }] });
        var signature = await PluginFixture.Send(request);
        Assert.True(serverKey.VerifyData(Encoding.UTF8.GetBytes(data), signature!, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public async Task MstDeploymentSavesTheSettingsAndRestartsThePipe()
    {
        _registry.SetPropertyValue("TempIV", "iv");
        _registry.SetPropertyValue("TempString", "text");
        _registry.DeleteValue("MstPresent");
        Assert.Null(await Deploy("""{"CanSkipRevocationCheck":"true"}"""));
        Assert.Equal("True", _registry.GetPropertyValue("IsDeployed"));
        Assert.Null(_registry.GetPropertyValue("TempIV") ?? _registry.GetPropertyValue("TempString"));
        Assert.Equal("true", (await RequestTests.InitialSettings())["CanSkipRevocationCheck"]);

        Assert.Null(_registry.GetPropertyValue("MstPresent"));
        var started = EAgentEvents.SERVICE_START_COMPLETE.ToString();
        plugin.Agent.RaiseEvent(started, plugin.Agent, new EventManagerArgs { EventName = started });
        Assert.Equal("False", _registry.GetPropertyValue("MstPresent"));

        _registry.DeleteValue("MstPresent");
        await Deploy("""{"CanSkipRevocationCheck":"true"}""");
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (_registry.GetPropertyValue("MstPresent") != "False")
        {
            Assert.True(DateTime.UtcNow < deadline, "MstPresent was not set once the service had started");
            await Task.Delay(50);
        }
    }

    [Theory]
    [InlineData("{}", true)]
    [InlineData("""{"DeploymentKey":"AAAA","Configuration":"AAAA"}""", false)]
    [InlineData(null, false)]
    public async Task FailedMstDeploymentIsLoggedAndLeavesTheSettingsUndeployed(string? configuration, bool invalid)
    {
        PluginFixture.SetStore("AppSetting.UploadDebugLogOnMstDeploymentFailed", "");
        PluginFixture.SetStore("Deployment.MstDataDecryptionFailed", "");
        var log = Path.Combine(PluginFixture.DataFolder, "StateLog.txt");
        var logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

        Assert.Null(await (configuration == null ? Deploy("[1]") : PluginFixture.Request("MSTDeployment", ("Configuration", configuration))));

        Assert.Equal("False", _registry.GetPropertyValue("IsDeployed"));
        Assert.Equal("True", await _store.GetDeploymentDetailsAsync(EAppSetting.MstDataDecryptionFailed));
        Assert.Equal(invalid ? "True" : "", await _store.GetAppSettingsValueAsync(EAppSetting.UploadDebugLogOnMstDeploymentFailed));
        Assert.Contains(File.ReadAllLines(log).Skip(logged), line => line.StartsWith("CommercialStateLogger Installer Critical") && line.Contains("MST_DATA_DECRYPTION_FAILED"));
    }

    [Fact]
    public void DeploymentDecryptionUsesTheRegistryKeyAndIv()
    {
        using var aes = Aes.Create();
        _registry.SetPropertyValue("SARMKey", Convert.ToBase64String(aes.Key));
        _registry.SetPropertyValue("SARMIv", Convert.ToBase64String(aes.IV));
        var decryption = ControllerDependencyResolver.Initialize.GetService<IDeploymentDecryption>()!;
        Assert.Equal("settings", decryption.DecryptData(Convert.ToBase64String(aes.EncryptCbc("settings"u8, aes.IV))));
        Assert.Null(decryption.DecryptData("not base64"));
    }

    private static Task<string?> Deploy(string settings)
    {
        File.WriteAllText(Path.Combine(PluginFixture.DataFolder, "DeploymentPrivateKey.pem"), DeploymentKey.ExportRSAPrivateKeyPem());
        var aesKey = RandomNumberGenerator.GetBytes(32);
        var configuration = new DeploymentConfiguration
        {
            DeploymentKey = Convert.ToBase64String(DeploymentKey.Encrypt(aesKey, RSAEncryptionPadding.OaepSHA256)),
            Configuration = PluginFixture.Encrypt(aesKey, settings),
        };
        return PluginFixture.Request("MSTDeployment", ("Configuration", JsonSerializer.Serialize(configuration)));
    }
}
