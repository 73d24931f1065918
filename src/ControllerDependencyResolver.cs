/*
 * Builds, once and under a lock, the dependency-injection container that the controller plugin
 * resolves its services from, and lazily loads the JSON application settings. What the container
 * holds depends on the project type reported by the central data store plugin. That plugin is
 * looked up through the agent the Controller constructor stores in a static property, so a
 * Controller must be created before Initialize is first read. Controller's pipe-server start path
 * reads Initialize to get its IApiMessageCommunicator.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities.GPO;
using Torritix.SupportAssist.Client.Utilities.StateLogger;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Controller
{
    /// <summary>
    /// Static class that resolves the services used by the plugin
    /// </summary>
    public static class ControllerDependencyResolver
    {
        #region Private Members

        private static readonly ILogger logger = LogManager.GetLogger(typeof(ControllerDependencyResolver));
        private static readonly object _syncObject = new object();
        /// <summary>
        /// Built container; it stays null until a build succeeds, and once set Initialize returns
        /// it unchanged.
        /// </summary>
        private static IServiceProvider _serviceProvider;
        private static IPluginResolver _pluginResolver;
        private static string _appSettingJson = "applicationSettings.json";
        private static IConfigurationRoot _configuration;  
        private static ServiceCollection ServiceRegistryCollections { get; set; } = new ServiceCollection();

        #endregion

        #region Public Members

        /// <summary>
        /// Method to Load Application Configuration Settings
        /// </summary>
        /// <returns></returns>
        public static IConfigurationRoot ApplicationConfiguration
        {
            get
            {
                // Built on the first read and reused afterwards; the JSON file is added as
                // required, so Build throws if it cannot be found. Unlike Initialize, this getter
                // takes no lock.
                _configuration ??= new ConfigurationBuilder().AddJsonFile(_appSettingJson).Build();
                return _configuration;
            }
        }

        /// <summary>
        /// Method to initialize the Contracts and Concrete Implementations required by the plugin.
        /// </summary>
        public static IServiceProvider Initialize
        {
            get
            {
                // Concurrent first reads wait here, so only one thread registers the services and
                // builds the container.
                lock (_syncObject)
                {
                    if (_serviceProvider != null)
                    {
                        return _serviceProvider;
                    }

                    ServiceRegistryCollections.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
                    ServiceRegistryCollections.AddSingleton<IRegistryUtility, RegistryUtility>();
                    ServiceRegistryCollections.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
                    ServiceRegistryCollections.AddSingleton<IApplicationUtility, ApplicationUtility>();
                    ServiceRegistryCollections.AddSingleton<IApiMessageCommunicator, ApiMessageCommunicator>();

                    // This instance is used directly below to find the central data store plugin.
                    // The registration on the next line is a separate type mapping that the
                    // container instantiates itself when asked for IPluginResolver.
                    _pluginResolver ??= new PluginResolver();
                    ServiceRegistryCollections.AddSingleton<IPluginResolver, PluginResolver>();

                    ServiceRegistryCollections.AddSingleton<IDllImports, DllImports>();
                    ServiceRegistryCollections.AddSingleton<ICertificateUtility, CertificateUtility>();
                    ServiceRegistryCollections.AddSingleton<IDeploymentDecryption,RijndaelManagedDecryption>();

                    // Uses the agent stored by the Controller constructor; if no Controller has
                    // been created yet, that agent is null when passed here.
                    ICentralDataStore centralDataStorePlugin = _pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    if (centralDataStorePlugin == null)
                    {
                        logger.Error("Central Data Store plugin could not be loaded.");
                        // Nothing is cached on this path, so the caller gets null and a later read
                        // runs this setup again.
                        return null;
                    }

                    // Blocks on the async project-type query while holding the lock. Consumer
                    // projects get the consumer state logger; every other value, not only a
                    // commercial one, gets the commercial logger plus the GPO registry reader.
                    if (centralDataStorePlugin.GetSubClientTypeAsync().GetAsyncResult() == EProjectType.Consumer)
                    {
                        ServiceRegistryCollections.AddSingleton<ISystemStateLogger, ConsumerStateLogger>();
                    }
                    else
                    {
                        ServiceRegistryCollections.AddSingleton<ISystemStateLogger, CommercialStateLogger>();
                        ServiceRegistryCollections.AddSingleton<IGpoRegistryReader, GpoRegistryReader>();
                    }

                    // Registrations are fixed once the provider is built; as all of them are
                    // singletons, each service is created on first resolution and then shared.
                    _serviceProvider = ServiceRegistryCollections.BuildServiceProvider();
                    return _serviceProvider;
                }
            }
        }
        #endregion

    }
}
