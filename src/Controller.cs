using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.Utilities;
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.SupportAssist.Client.Plugin.Controller
{
    #region Plugin Framework
    /// <summary>
    /// Controller plugin that hosts the pipe communication server.
    /// </summary>
    [SupportedOSPlatform("windows")]
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(IController))]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = PluginVersion)]

    public class Controller : IAgentPlugin, IController, ISupportAssistPluginType
    {

        private const string PluginName = "Controller Plugin";
        private const string PluginVersion = "1.0";
        private const string PluginId = "{d7c3f6c3-720f-4f8e-b6b9-0e30c47e4b87}";
        private const string PluginDesc = "Controller Plugin for SupportAssist";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://torritix.example";
        private const string PublisherSupport = "SupportAssist Client";

        private readonly IAgent _agent;

        /// <summary>
        /// Controller Plugin Agent Public variable
        /// </summary>
        public static IAgent ControllerPluginAgent { get; set; }

        /// <summary>
        /// Gets or sets the ApiMessageCommunicator.
        /// </summary>
        private IApiMessageCommunicator ApiMessageCommunicator { get; set; }

        private readonly ILogger Logger = LogManager.GetLogger(typeof(Controller));

        /// <summary>
        /// Controller constructor
        /// </summary>
        /// <param name="agent"></param>
        public Controller(IAgent agent) {
            _agent = agent;
            // The static copy is what ControllerDependencyResolver passes to the plugin resolver,
            // so it must be set before the service provider is first built; a later Controller
            // instance overwrites it.
            ControllerPluginAgent = agent;
        }

        /// <summary>
        /// Call back method when in agent plug-in have been loaded 
        /// </summary>
        /// <returns></returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true
            };
        }

        /// <summary>
        /// Called when plugin is started. Call is non-blocking
        /// Starts the named pipe server
        /// </summary>
        public void OnStartPlugin()
        {
            // The server starts on a pool thread so the agent's start call returns at once; the start
            // is logged once the server runs, or else the failure that stopped it.
            Task.Run(StartNamePipeServer).ContinueWith(start =>
            {
                if (start.IsFaulted)
                {
                    Logger.Error($"Plugin failed to start: {start.Exception!.GetBaseException().Message}");
                }
                else
                {
                    Logger.Info($"Plugin started: {_agent.ServiceName}");
                }
            });
        }

        /// <summary>
        /// Called to Stop Plugin. Call is non-blocking
        /// Stops the named pipe server
        /// </summary>
        public void OnStopPlugin()
        {
            // Stopping also runs on a pool thread, so the call returns before the pipe service has
            // actually stopped.
            Task.Run(() =>
            {
                CommunicationPipeServerHelper.Instance.StopPipeService();
                Logger.Debug(_agent.ServiceName + " Controller Plugin stopped.");
            });

        }

        #region IController Methods
        /// <summary>
        /// To get the service type of the plug-in 
        /// </summary>
        /// <returns>return the plug-in type</returns>
        public Task<EServiceType> GetServiceTypeAsync() => Task.Run(() => EServiceType.Both);

        /// <summary>
        /// To notify event to the plug-in 
        /// <param name="eventMessage">event message need to be notified</param>
        /// </summary>
        public Task NotifyAsync(BaseCommand eventMessage) => Task.Run(() =>
        {
            // The command is accepted and only logged; no action follows from it.
            Logger.Info("Need to implement");
        });

        /// <inheritdoc />
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            // Callers must not send responses to this plugin; this overload always throws.
            throw new NotSupportedException();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Method to Initialize and Start the Pipe communication server to receive and send messages.
        /// </summary>
        private void StartNamePipeServer()
        {
            // If the central data store plugin cannot be loaded, Initialize returns null and this
            // line throws, ending the start task without a running server.
            ApiMessageCommunicator = ControllerDependencyResolver.Initialize.GetService<IApiMessageCommunicator>();

            // The communicator is handed to the shared helper before the server is initialized, so
            // the server has a communicator once it begins taking messages.
            CommunicationPipeServerHelper.Instance.InitializeApiMessageCommunicator(ApiMessageCommunicator);

            CommunicationPipeServerHelper.Instance.InitializePipeServer();
        }


        #endregion

    }
    #endregion
}
