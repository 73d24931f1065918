// Host example: the agent's part in loading the Controller plugin, on the stand-in agent and its stand-in plugins.
using System.Diagnostics;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.Plugin.Controller;
using Torritix.SupportAssist.Client.Plugins;

var agent = StandInHost.CreateAgent(Process.GetCurrentProcess().ProcessName);
var controller = new Controller(agent);
agent.Plugins.Add(controller);
var info = controller.GetAgentPluginInfo();
Console.WriteLine($"{info.PluginName} {info.PluginGuid} {info.PluginVersion}");

controller.OnStartPlugin();
var started = EAgentEvents.SERVICE_START_COMPLETE.ToString();
agent.RaiseEvent(started, agent, new EventManagerArgs { EventName = started });
Console.WriteLine($"Serving on pipe {CommunicationPipeServer.PipeName} until standard input ends.");

while (Console.ReadLine() != null) { }
controller.OnStopPlugin();
