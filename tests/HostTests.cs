/*
 * Tests the controller plugin as a host component: its identity, starting and stopping its pipe
 * server, the services it builds, and how it rejects requests it does not know. The tests in this
 * class use the single plugin that the collection fixture starts, so a test that stops it must
 * start it again, or later tests in the collection find no pipe. The failed-start test runs a
 * separate process with its own data folder, so a broken store there never reaches the shared
 * plugin.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugins;
using Torritix.SupportAssist.Client.Utilities.StateLogger;

namespace Torritix.SupportAssist.Client.Plugin.Controller.Tests;

[Collection(PluginFixture.Name)]
public class HostTests(PluginFixture plugin)
{
    [Fact]
    public void PluginInfoNamesThePlugin()
    {
        var info = plugin.Controller.GetAgentPluginInfo();
        Assert.Equal(("Controller Plugin", new Guid("d7c3f6c3-720f-4f8e-b6b9-0e30c47e4b87"), "1.0"), (info.PluginName, info.PluginGuid, info.PluginVersion));
    }

    [Fact]
    public async Task StartBuildsTheServicesOfTheProjectTypeAndServesThePipe()
    {
        Assert.NotNull(await PluginFixture.Request("GetLaunchArguments"));
        // The commercial state logger follows from the fixture writing ProjectType CommandCenter
        // into the store before starting the plugin.
        Assert.IsType<CommercialStateLogger>(ControllerDependencyResolver.Initialize.GetService<ISystemStateLogger>());
    }

    [Fact]
    public async Task AFailedStartIsLoggedAndNotReportedAsStarted()
    {
        var data = Directory.CreateTempSubdirectory("controller-start").FullName;
        // A lone "{" is truncated JSON, so the store cannot be parsed and the child's start fails.
        File.WriteAllText(Path.Combine(data, CentralDataStore.StoreFile), "{");
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Example.dll")]) { RedirectStandardInput = true, RedirectStandardOutput = true };
        // Pointing ProgramData at the new folder makes the child read this broken store instead of
        // the fixture's folder.
        start.Environment["ProgramData"] = data;
        using var host = Process.Start(start)!;
        string? line;
        // Reads until the first line carrying either marker, or until output ends.
        while ((line = await host.StandardOutput.ReadLineAsync()) != null && !line.Contains("Plugin started") && !line.Contains("failed to start")) { }
        host.StandardInput.Close();
        await host.WaitForExitAsync();
        // Because the loop stops at the first marker, this also proves that "Plugin started" was
        // not printed first.
        Assert.Contains("ERROR Controller Plugin failed to start", line);
    }

    [Fact]
    public async Task StopClosesThePipeUntilTheNextStart()
    {
        plugin.Controller.OnStopPlugin();
        // The pipe may not close immediately on stop, so the test polls for up to ten seconds
        // before failing.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (await Answers())
        {
            Assert.True(DateTime.UtcNow < deadline, "the pipe still answers");
        }
        // Restarting keeps the pipe available for the other tests in the collection, and the error
        // reply shows it serves again.
        plugin.Controller.OnStartPlugin();
        Assert.Equal("Error: invalid Request", await PluginFixture.Request("Unknown"));

        static async Task<bool> Answers()
        {
            // The short 200 ms connect timeout makes each poll quick; a timeout or a null reply
            // both count as no answer.
            try { return await PluginFixture.Send("", 200) != null; }
            catch (TimeoutException) { return false; }
        }
    }

    [Fact]
    public async Task ControllerContract()
    {
        Assert.Equal(EServiceType.Both, await plugin.Controller.GetServiceTypeAsync());
        await plugin.Controller.NotifyAsync(new BaseCommand());
        // A BaseCommand is accepted, while a MessageResponse must be refused with
        // NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(() => plugin.Controller.NotifyAsync(new MessageResponse()));
    }

    /// <summary>
    /// Both an empty message and an unknown request type get the same error text.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("""{"RequestType":"Unknown"}""")]
    public async Task AnyOtherRequestIsInvalid(string request) =>
        Assert.Equal("Error: invalid Request", Encoding.UTF8.GetString((await PluginFixture.Send(request))!));

    [Fact]
    public void ApplicationConfigurationIsThePluginSettingsFile() =>
        Assert.Empty(ControllerDependencyResolver.ApplicationConfiguration.AsEnumerable());
}
