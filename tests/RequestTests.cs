/*
 * Exercises each pipe request the controller answers: a test writes inputs into the shared data
 * folder or store, sends a request through the fixture, and checks the reply or a file the plugin
 * writes. Tests that change the store's ProjectType put CommandCenter back in a finally block, so
 * the commercial setup the other tests expect survives a failure. InitialSettings turns the
 * GetInstallerInitialSettings reply, a ClientRequest whose Response carries key/value pairs, into
 * a dictionary the tests index by key.
 */
using System.Diagnostics;
using System.Text.Json;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugins;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.Controller.Tests;

[Collection(PluginFixture.Name)]
public class RequestTests(PluginFixture plugin)
{
    [Fact]
    public async Task GetLaunchArgumentsAnswersTheUIPluginArguments()
    {
        File.WriteAllText(Path.Combine(PluginFixture.DataFolder, "LaunchArguments.txt"), "--page=scan");
        Assert.Equal("--page=scan", await PluginFixture.Request("GetLaunchArguments"));
    }

    [Fact]
    public async Task GetInstallerInitialSettingsAnswersProxyPrivacyAndRevocationCheck()
    {
        // An empty value for this deployment setting must come back as "false".
        PluginFixture.SetStore("Deployment.CanSkipRevocationCheck", "");
        var settings = await InitialSettings();
        Assert.Equal(["UserProxy", "privacySetting", "CanSkipRevocationCheck"], settings.Keys);
        Assert.Equal("false", settings["CanSkipRevocationCheck"]);
    }

    /// <summary>
    /// For example, the first row (CommandCenter, empty consent, AcceptInstallUpdate False,
    /// IsUIOpen True) expects True, while the fourth row (Consumer with only IsUIOpen True) expects
    /// False.
    /// </summary>
    [Theory]
    [InlineData("CommandCenter", "", "False", "True", "True")]
    [InlineData("Consumer", "true", "", "", "True")]
    [InlineData("Consumer", "", "False", "", "False")]
    [InlineData("Consumer", "", "", "True", "False")]
    [InlineData("CommandCenter", "false", "", "", "False")]
    public async Task PrivacySettingNeedsConsentAndReadinessForAutoUpgrade(string projectType, string consent, string acceptInstallUpdate, string uiOpen, string expected)
    {
        PluginFixture.SetStore("ProjectType", projectType);
        PluginFixture.SetStore("AppSetting.PrivacyConsent", consent);
        PluginFixture.SetStore("AppSetting.AcceptInstallUpdate", acceptInstallUpdate);
        PluginFixture.SetStore("AppSetting.IsUIOpen", uiOpen);
        try
        {
            Assert.Equal(expected, (await InitialSettings())["privacySetting"]);
        }
        finally
        {
            PluginFixture.SetStore("ProjectType", "CommandCenter");
        }
    }

    [Fact]
    public async Task SaveUIDataSavesTheMicroSurvey()
    {
        Assert.Equal("Success", await PluginFixture.Request("SaveUIData", ("ClickFeedClickStr", "scan"), ("SessionId", "s-81"), ("Rating", "4"), ("FeedBack", "fast")));
        // Contains is used because the file may also hold entries from other tests; the survey is
        // written with camel-case property names.
        Assert.Contains("""{"clickFeedClick":"scan","sessionId":"s-81","rating":"4","feedback":"fast"}""", PluginFixture.DataFile("MicroSurvey.txt"));
    }

    [Theory]
    [InlineData("action=open&q-17", "Click q-17")]
    [InlineData("CancelledBtnQueueID&type=alert&q-18", "Cancel q-18")]
    public async Task SaveUIDataWithQueueIdProcessesAClickOrACancel(string details, string expected)
    {
        Assert.Equal("Success", await PluginFixture.Request("SaveUIData", ("SessionId", "s-90"), ("QueueId", details)));
        // Splitting into lines makes the check match a whole line rather than a substring.
        Assert.Contains(expected, PluginFixture.DataFile("Notifications.txt").Split(Environment.NewLine));
    }

    [Theory]
    [InlineData(EProxyOption.User, true)]
    [InlineData(EProxyOption.None, false)]
    public async Task SaveProxyStoresTheProxyAndOnlyAUserProxyIsShown(EProxyOption option, bool shown)
    {
        var proxy = new Proxy { ProxyAddress = "proxy.example", ProxyPort = "3128", ProxyUserName = "ann", ProxyOption = option };
        // Serializing with the shared converter options makes this JSON comparable to the
        // UserProxy value returned later.
        var json = JsonSerializer.Serialize(proxy, JsonSerializerOptionsUtility.JsonSerializeConverterOptions());
        Assert.Equal("Success", await PluginFixture.Request("SaveProxy", ("Proxy", json)));
        // A fresh CentralDataStore reads the store from ProgramData, so this checks what was
        // actually saved.
        Assert.Equal(option, (await new CentralDataStore().GetProxyAsync())!.ProxyOption);
        Assert.Equal(shown ? json : "", (await InitialSettings())["UserProxy"]);
    }

    [Fact]
    public async Task SaveProxyWithLaunchUILaunchesTheApp()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // The launch is observed as a printed line, so console output is captured and restored in
        // finally even if the request fails.
        Console.SetOut(output);
        try
        {
            Assert.Equal("Success", await PluginFixture.Request("SaveProxy", ("LaunchUI", "")));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Launch TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2!App ?launch/", output.ToString());
    }

    [Fact]
    public async Task SendProgressRaisesTheProgressEvent()
    {
        var progress = new TaskCompletionSource<object?>();
        // TrySetResult tolerates the event firing more than once.
        EventHandler<EventManagerArgs> handler = (_, e) => progress.TrySetResult(e.Tag);
        plugin.Agent.RegisterForEvent("MspInstallationProgress", handler);
        try
        {
            Assert.Equal("Success", await PluginFixture.Request("SendProgress", ("Progress", "42")));
            // The ten-second limit turns a missing event into a TimeoutException instead of a
            // hang.
            Assert.Equal("42", await progress.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            plugin.Agent.UnregisterForEvent("MspInstallationProgress", handler);
        }
    }

    [Fact]
    public async Task RunSelfDiagnosisTestsAnswersEveryCheck()
    {
        var results = JsonSerializer.Deserialize<Dictionary<string, bool>>((await PluginFixture.Request("RunSelfDiagnosisTests"))!)!;
        // The first check is named after the current process, matching the agent that the fixture
        // creates from the process name.
        string[] checks = [Process.GetCurrentProcess().ProcessName, "CentralDataStore", "UIPlugin", "SharedPlugin", "NotificationManager", "ServiceConfigurationMsp", "SelfDiagnosis"];
        // Both sides are ordered so the comparison ignores dictionary order.
        Assert.Equal(checks.Order(), results.Keys.Order());
        Assert.All(results.Values, Assert.True);
    }

    /// <summary>
    /// ToDictionary throws if the reply repeats a key, and a null reply or Response fails here
    /// instead of inside the tests.
    /// </summary>
    public static async Task<Dictionary<string, string>> InitialSettings() =>
        JsonSerializer.Deserialize<ClientRequest>((await PluginFixture.Request("GetInstallerInitialSettings"))!)!.Response!.ToDictionary(a => a.Key, a => a.Value);
}
