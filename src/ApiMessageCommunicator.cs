/*
 * Handles JSON requests that arrive over a communication pipe. Each request is deserialized into a
 * ClientRequest and dispatched on its RequestType to a handler, and most handlers write their
 * reply back through the same pipe server. Plugin services are looked up through IPluginResolver
 * each time their property is read. ExecuteRequest resolves the launcher, registry and encryption
 * services first, because the later helpers read those fields. The MST deployment path decrypts
 * and applies the settings, records the result in the registry and restarts the pipe. It then
 * clears MstPresent once the service reports start-complete, either at once or later through an
 * event subscription.
 */
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.AddLogger;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.Utilities.StateLogger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel.Deployment;

namespace Torritix.SupportAssist.Client.Plugin.Controller
{
    [SupportedOSPlatform("windows")]
    public partial class ApiMessageCommunicator : IApiMessageCommunicator
    {
        /// <summary>
        /// Shared by every instance, so all log lines from this class go to one logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ApiMessageCommunicator));

        /// <summary>
        /// These fields keep the instance from the most recent property read or ExecuteRequest
        /// call. They are not a cache, because each getter overwrites its field before returning
        /// it.
        /// </summary>
        private ICentralDataStore? _centralDataStore = null;
        private INotificationManager? _notificationManager = null;
        private IServiceWindowLauncher? _serviceWindowLauncher = null;
        private IRegistryUtility? _registryUtility = null;
        private IEncryptionDecryption? _encryptionDecryption = null;
        private ISelfDiagnosis? _selfDiagnosis = null;
        private ISystemStateLogger? _stateLogger;
        /// <summary>
        /// Resolved on first use and kept after that. If the container returns null the field stays
        /// null, so the next read tries the lookup again.
        /// </summary>
        private ISystemStateLogger StateLogger => _stateLogger ??= ControllerDependencyResolver.Initialize.GetService<ISystemStateLogger>()!;


        /// <summary>
        /// Represents IUIPlugin.
        /// </summary>
        private IUIPlugin? uiPlugin;

        /// <summary>
        /// Property used to resolve and get IUIPlugin instance.
        /// </summary>
        public IUIPlugin? UIPlugin
        {
            get
            {
                // A fresh lookup runs on every read instead of reusing uiPlugin. The 'as' cast
                // gives null when the resolver returns something that is not an IUIPlugin.
                var pluginResolver = ControllerDependencyResolver.Initialize.GetService<IPluginResolver>()!;
                uiPlugin = pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(IUIPlugin)) as IUIPlugin;
                return uiPlugin;
            }
        }

        /// <summary>
        /// Property used to resolve and get ICentralDataStore instance.
        /// </summary>
        public ICentralDataStore? CentralDataStore
        {
            get
            {
                var pluginResolver = ControllerDependencyResolver.Initialize.GetService<IPluginResolver>()!;
                _centralDataStore = pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                return _centralDataStore;
            }
        }

        /// <summary>
        /// Static and uncached, so every read performs a new resolver lookup.
        /// </summary>
        public static ISharedPlugin? SharedPlugin
        {
            get
            {
                var pluginResolver = ControllerDependencyResolver.Initialize.GetService<IPluginResolver>()!;
                return pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(ISharedPlugin)) as ISharedPlugin;
            }
        }

        /// <summary>
        /// Property used to resolve and get INotificationManager instance.
        /// </summary>
        public INotificationManager? NotificationManager
        {
            get
            {
                var pluginResolver = ControllerDependencyResolver.Initialize.GetService<IPluginResolver>()!;
                _notificationManager = pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(INotificationManager)) as INotificationManager;
                return _notificationManager;
            }
        }

        /// <summary>
        /// Property to resolve and get IServiceConfigurationMsp instance
        /// </summary>
        public static IServiceConfigurationMsp? ServiceConfigurationMsp
        {
            get
            {
                var pluginResolver = ControllerDependencyResolver.Initialize.GetService<IPluginResolver>()!;
                return pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(IServiceConfigurationMsp)) as IServiceConfigurationMsp;
            }
        }

        /// <summary>
        /// RunSelfDiagnosisTests reads the _selfDiagnosis field that this getter assigns, not the
        /// property.
        /// </summary>
        public ISelfDiagnosis? SelfDiagnosis
        {
            get
            {
                var pluginResolver = ControllerDependencyResolver.Initialize.GetService<IPluginResolver>()!;
                _selfDiagnosis = pluginResolver.GetInternalPlugin(Controller.ControllerPluginAgent, typeof(ISelfDiagnosis)) as ISelfDiagnosis;
                return _selfDiagnosis;
            }
        }
        /// <summary>
        /// Returns true when the selected handler finishes without throwing, and false on any
        /// exception. An empty or null message skips deserialization, and dispatch then uses the
        /// RequestType of a newly constructed ClientRequest.
        /// </summary>
        public bool ExecuteRequest(ICommunicationPipeServer pipeServer, string requestMessage)
        {
            ClientRequest clientRequest = new ClientRequest();
            string errorText = "Error: invalid Request";
            try
            {
                if (!string.IsNullOrEmpty(requestMessage))
                {
                    // A JSON body of null deserializes to null. The null-forgiving operator does
                    // not stop the following RequestType access from throwing, and the catch turns
                    // that into a false return.
                    clientRequest = JsonSerializer.Deserialize<ClientRequest>(requestMessage)!;
                }
                // These are resolved on every request before dispatch. ApplyMstSettings,
                // SaveDeploymentSettings and SetMstPresentToFalse all read these fields.
                _serviceWindowLauncher = ControllerDependencyResolver.Initialize.GetService<IServiceWindowLauncher>();
                _registryUtility = ControllerDependencyResolver.Initialize.GetService<IRegistryUtility>();
                _encryptionDecryption = ControllerDependencyResolver.Initialize.GetService<IEncryptionDecryption>();
                Logger.Info("clientRequest.RequestType " + clientRequest.RequestType);
                switch (clientRequest.RequestType)
                {
                    case "ValidateServerSignature":
                        // The first argument is treated as the server hash. An empty argument list
                        // throws here and ends in the catch block.
                        var serverHash = clientRequest.RequestArguments[0].Value;
                        var tempPath = Path.Combine(FolderPath.GetFolderPath(EFeaurePath.PipeAck, CentralDataStore!.GetInstallDetailsAsync().GetAsyncResult().ProgramDataDir), "data.txt");
                        // This reply goes out as raw bytes, unlike the string replies used by the
                        // other cases.
                        pipeServer.SendByteMessageAsync(ValidateServerSignature(tempPath, serverHash));
                        break;
                    case "GetLaunchArguments":
                        Logger.Debug("GetLaunchArguments API call started");
                        // GetAsyncResult blocks the pipe thread until the plugin returns the
                        // launch arguments.
                        var keyValuePair = UIPlugin!.GetLaunchArgumentsAsync(clientRequest).GetAsyncResult();
                        pipeServer.SendMessageAsync(keyValuePair);
                        break;
                    case "GetInstallerInitialSettings":
                        pipeServer.SendMessageAsync(GetInstallerInitialSettings());
                        break;
                    case "SaveUIData":
                        Logger.Info("SaveMicroSurveyDetails API call started");
                        // With no arguments nothing is saved, but "Success" is still sent below.
                        if (clientRequest.RequestArguments != null)
                        {
                            var clickFeedClickStr = clientRequest.RequestArguments.Find(x=>x.Key=="ClickFeedClickStr");
                            var rating = clientRequest.RequestArguments.Find(x => x.Key == "Rating");
                            var feedback = clientRequest.RequestArguments.Find(x => x.Key == "FeedBack");
                            var sessionid = clientRequest.RequestArguments.Find(x => x.Key == "SessionId");
                            // A QueueId argument takes precedence over the survey fields. The
                            // survey is saved only when all four of its keys are present.
                            if (clientRequest.RequestArguments.Find(x => x.Key == "QueueId") != null)
                            {
                                var notificationDetails = clientRequest.RequestArguments.Find(x => x.Key == "QueueId")!.Value;
                                // The queue id is the text after the last '&'. For example,
                                // "Notify&7" gives "7". With no '&', LastIndexOf returns -1 and
                                // Substring(0) yields the whole string.
                                int lastIndex = notificationDetails.LastIndexOf('&');
                                var queueIdValue = notificationDetails.Substring(lastIndex + 1);
                                TriggerNotificationFlow(notificationDetails, queueIdValue);
                            }
                            else if(clickFeedClickStr != null && rating != null && feedback != null && sessionid != null)
                            {
                                // The returned task is not awaited, so "Success" can be sent
                                // before the upload finishes.
                                UIPlugin!.SaveAndUploadMicroSurveyDetailsAsync(clickFeedClickStr.Value, sessionid.Value, rating.Value, feedback.Value);
                            }
                        }
                        pipeServer.SendMessageAsync("Success");
                        break;
                    case "SaveProxy":
                        // Only the presence of the LaunchUI key matters here, not its value. When
                        // it is present the UI app is launched instead of a proxy being saved.
                        if (clientRequest.RequestArguments.Exists(x => x.Key == "LaunchUI"))
                        {
                            _serviceWindowLauncher!.LaunchUWP("TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2", "App", "?launch/");
                            pipeServer.SendMessageAsync("Success");
                        }
                        else
                        {
                            // SaveProxy returns "Success" or an empty string, and that result
                            // becomes the reply.
                            pipeServer.SendMessageAsync(SaveProxy(clientRequest.RequestArguments));
                        }
                        break;
                    case "SendProgress":
                        // When no Progress argument is present, no reply is sent for this request.
                        var isProgressFound = clientRequest.RequestArguments.Exists(x => x.Key == "Progress");
                        if (isProgressFound)
                        {
                            var progress = clientRequest.RequestArguments.Find(x => x.Key == "Progress")!.Value;
                            Logger.Info("Progress received from installer - " + progress);
                            EventManagerArgs eventManagerArgs = new EventManagerArgs() { EventName = "MspInstallationProgress", Tag = progress };
                            // The event is raised on the thread pool so that its handlers do not
                            // delay the pipe reply.
                            Task.Run(() =>
                            {
                                Controller.ControllerPluginAgent.RaiseEvent("MspInstallationProgress", this, eventManagerArgs);
                            });
                            pipeServer.SendMessageAsync("Success");
                        }
                        break;
                    case "RunSelfDiagnosisTests":
                        pipeServer.SendMessageAsync(RunSelfDiagnosisTests());
                        break;
                    case "MSTDeployment":
                        // This case sends no reply itself, because ApplyMstSettings restarts the
                        // pipe server.
                        ApplyMstSettings(pipeServer, _registryUtility!, clientRequest);
                        break;
                    default:
                        pipeServer.SendMessageAsync(errorText);
                        break;
                }
            }
            catch (Exception exp)
            {
                // Any reply a handler had not sent before throwing is skipped, and the caller only
                // sees false.
                Logger.Error("Exception occurred while executing LaunchArgs command: " + exp.Message);
                return false;
            }
            return true;
        }

        private void ApplyMstSettings(ICommunicationPipeServer pipeServer, IRegistryUtility regUtility, ClientRequest clientRequest)
        {
            // The handler is unregistered before it is registered, so repeated MST requests leave
            // a single subscription and not duplicates.
            Controller.ControllerPluginAgent.UnregisterForEvent(EAgentEvents.SERVICE_START_COMPLETE.ToString(), OnServiceStartCompleted);
            Controller.ControllerPluginAgent.RegisterForEvent(EAgentEvents.SERVICE_START_COMPLETE.ToString(), OnServiceStartCompleted);

            // The first argument carries the MST deployment JSON. On each early failure,
            // SaveDeploymentSettings returns a newly constructed DeploymentStatus.
            DeploymentStatus deploymentStatus = SaveDeploymentSettings(clientRequest.RequestArguments[0].Value);

            //Set IsDeployed value (True or False) in registry.
            if (regUtility is not null)
            {
                // Whatever IsDeployed the returned status holds is written, including the value in
                // the fresh status returned on failure paths.
                regUtility.SetPropertyValue(ERegistryKey.IsDeployed.ToString(), deploymentStatus.IsDeployed.ToString());
                regUtility.DeleteValue("TempIV");
                regUtility.DeleteValue("TempString");
            }
            SharedPlugin!.HandleSubClientChangeAsync(deploymentStatus).GetAsyncResult();
            // The pipe is stopped and started again after the deployment settings have been handed
            // to the shared plugin.
            pipeServer.Stop();
            pipeServer.Start();

            // If the service has already started, the start-complete event may not be raised
            // again, so MstPresent is cleared now. Otherwise OnServiceStartCompleted clears it
            // when the event arrives.
            if (ServiceConfigurationMsp!.IsServiceStartCompleteAsync().GetAsyncResult())
            {
                // handle start completed for service start detection
                Logger.Info("Service already started.");
                SetMstPresentToFalse();
            }
        }

        private void OnServiceStartCompleted(object sender, EventManagerArgs e)
        {
            Logger.Info("Service Start Completed.");
            SetMstPresentToFalse();
        }
        /// <summary>
        /// Both paths end here. Unregistering first means a later event will not write MstPresent
        /// again. This relies on _registryUtility having been set by ExecuteRequest.
        /// </summary>
        private void SetMstPresentToFalse()
        {
            Logger.Info("Set MstPresent : FALSE");
            Controller.ControllerPluginAgent.UnregisterForEvent(EAgentEvents.SERVICE_START_COMPLETE.ToString(), OnServiceStartCompleted);
            _registryUtility!.SetPropertyValue(ERegistryKey.MstPresent.ToString(), "False");
        }

        private void TriggerNotificationFlow(string notificationDetails, string queueIdValue)
        {
            // The marker is searched for anywhere in the full notification string, not only in the
            // extracted queue id.
            if (notificationDetails.Contains("CancelledBtnQueueID"))
            {
               // Neither notification call is awaited, so processing continues after the reply.
               NotificationManager!.ProcessCancelBtnClickAsync(queueIdValue);
            }
            else
            {
              NotificationManager!.ProcessNotificationClickWithoutUIAsync(queueIdValue);
            }
        }

        /// <summary>
        /// Only the first line of the file is used. The value decrypted with the server hash is
        /// then used to sign that same line, and the signature is returned as the byte reply.
        /// </summary>
        private static byte[] ValidateServerSignature(string programDataPath, string serverHash)
        {
            var dataToEncrypt = File.ReadAllLines(programDataPath).FirstOrDefault();
            var decryptedToken = AsymmetricValidation.DecryptDataInString(dataToEncrypt!, serverHash);
            return AsymmetricValidation.SignData(decryptedToken, dataToEncrypt!);
        }

        /// <summary>
        /// Data is saved only when exactly one argument is present. Any other count saves nothing
        /// but still returns "Success". Exceptions return an empty string, which becomes the pipe
        /// reply.
        /// </summary>
        private string SaveProxy(List<Arguments> arguments)
        {
            try
            {
                //Argument count will be 1 and hence using 0th index
                if (arguments.Count == 1)
                {
                    //Json is in the form UWPProxy 
                    var uwpProxy = JsonSerializer.Deserialize<Proxy>(arguments[0].Value, JsonSerializerOptionsUtility.JsonSerializeConverterOptions());
                    //converting UWPProxy to BGProxy
                    Proxy bgProxy = new()
                    {
                        ConnectionType = uwpProxy!.ConnectionType,
                        ProxyAddress = uwpProxy.ProxyAddress,
                        ProxyPort = uwpProxy.ProxyPort,
                        ProxyDomain = uwpProxy.ProxyDomain,
                        ProxyUserName = uwpProxy.ProxyUserName,
                        ProxySecretCode = uwpProxy.ProxySecretCode,
                        ProxyOption = uwpProxy.ProxyOption,
                        ModifiedTime = uwpProxy.ModifiedTime
                    };
                    // Blocks until the data store has saved the copied proxy.
                    CentralDataStore!.SaveProxyAsync(bgProxy).GetAsyncResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occurred while saving proxy details: " + ex.Message);
                return string.Empty;
            }
            return "Success";
        }

        /// <summary>
        /// Builds a ClientRequest whose Response holds UserProxy, privacySetting and
        /// CanSkipRevocationCheck in that order, serialized with the shared converter options. If
        /// any step throws, the empty string is returned.
        /// </summary>
        private string GetInstallerInitialSettings()
        {
            var response = string.Empty;
            try
            {
                var lstArguments = new List<Arguments>();
                var userProxyArgument = new Arguments
                {
                    Key = "UserProxy",
                    Value = GetUserProxyAsString()
                };
                var privacySettingArgument = new Arguments
                {
                    Key = "privacySetting",
                    Value = GetPrivacySetting().ToString()
                };

                var bypassRevocationCheckArgument = new Arguments
                {
                    Key = "CanSkipRevocationCheck",
                    Value = GetCanSkipRevocationAsString()
                };

                lstArguments.Add(userProxyArgument);
                lstArguments.Add(privacySettingArgument);
                lstArguments.Add(bypassRevocationCheckArgument);

                var responseClientRequest = new ClientRequest
                {
                    Response = lstArguments,
                };
                response = JsonSerializer.Serialize(responseClientRequest, JsonSerializerOptionsUtility.JsonSerializeConverterOptions());
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while getting Installer Initial Settings : " + ex.Message);

            }
            return response;
        }
        /// <summary>
        /// Returns true only when consent is unset or parses as true, and the system is ready for
        /// auto-upgrade. For example, "False" gives false. A value like "abc" makes
        /// Convert.ToBoolean throw, and the catch then returns true. IsSystemReadyForAutoUpgrade
        /// runs before the consent check, so its logging always happens.
        /// </summary>
        private bool GetPrivacySetting()
        {
            try
            {
                var value = CentralDataStore!.GetAppSettingsValueAsync(EAppSetting.PrivacyConsent).GetAsyncResult();
                var systemReadyForAutoUpgrade = IsSystemReadyForAutoUpgrade();
                return (string.IsNullOrEmpty(value) || Convert.ToBoolean(value)) && systemReadyForAutoUpgrade;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Only a stored proxy whose option is User is serialized. A missing proxy or any other
        /// option yields an empty string.
        /// </summary>
        private string GetUserProxyAsString()
        {
            var proxy = CentralDataStore!.GetProxyAsync().GetAsyncResult();
            return proxy != null &&
                   proxy.ProxyOption == EProxyOption.User ?
                   JsonSerializer.Serialize(proxy, JsonSerializerOptionsUtility.JsonSerializeConverterOptions()) :
                   string.Empty;
        }

        /// <summary>
        /// When no deployment value is stored, this falls back to the literal "false".
        /// </summary>
        private string GetCanSkipRevocationAsString()
        {
            var value = CentralDataStore!.GetDeploymentDetailsAsync(EAppSetting.CanSkipRevocationCheck).GetAsyncResult();
            return !string.IsNullOrEmpty(value) ? value : "false";
        }

        /// <summary>
        /// Merges the service status results with the parallel test results. Union removes only
        /// exact duplicate key-value pairs. The same key with different values makes ToDictionary
        /// throw, and this method then returns an empty string. A null service result serializes as
        /// "null".
        /// </summary>
        private string RunSelfDiagnosisTests()
        {
            try
            {
                var outputresults = GetSelfDiagnosisResults();

                var result = _selfDiagnosis!.SupportAssistServicesStatusCheck();
                // The null-conditional operator means that a null status check result skips the
                // merge entirely, so the parallel test results are dropped too.
                var serviceResults = result?.Union(outputresults).ToDictionary(pair => pair.Key, pair => pair.Value);
                return JsonSerializer.Serialize(serviceResults);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception at RunSelfDiagnosisTests : {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Tests run in parallel. Only the first key of each test's dictionary is kept. When two
        /// tests report the same key, TryAdd keeps whichever result finishes first.
        /// </summary>
        private ConcurrentDictionary<string, bool> GetSelfDiagnosisResults()
        {
            var results = new ConcurrentDictionary<string, bool>();
            var parallelTasks = GetSelfDiagnosisTests();
            Parallel.ForEach(parallelTasks, test =>
            {
                var testResults = test();
                var testResultKey = testResults?.Keys?.FirstOrDefault();
                if (testResults != null && testResultKey != null)
                {
                    results.TryAdd(testResultKey, testResults[testResultKey]);
                }

            });

            return results;
        }

        /// <summary>
        /// Decrypts and applies the MST configuration in SaveOnly mode. Each failure logs
        /// MstDataDecryptionFailed and returns an unapplied DeploymentStatus. Only the first
        /// failure case also schedules a debug-log upload.
        /// </summary>
        private DeploymentStatus SaveDeploymentSettings(string mstContent)
        {
            DeploymentStatus response = new();
            bool isFipsEnabled = _registryUtility!.IsFipsEnabled();
            Logger.Info($"FIPS enabled: {isFipsEnabled}");

            LogFipsEnabled(isFipsEnabled);
            Logger.Info("Save MST setting from WEB.");

            var options = JsonExtensions.GetDefaultSerializerOptions();

            // This check fails when the text is not valid JSON for DeploymentConfiguration, or
            // when its DeploymentKey is null or empty.
            if (!mstContent.TryDeserializeJson(out DeploymentConfiguration? deploymentConfiguration, options) || 
                string.IsNullOrEmpty(deploymentConfiguration?.DeploymentKey))
            {
                Logger.Error("Invalid Deployment Configuration.");
                LogInstallationState(InstallerConstants.MstDataDecryptionFailed);
                ScheduleToUploadDebugLogOnMstDeploymentFailure();
                return response;
            }

            var deploymentKey = deploymentConfiguration.DeploymentKey;
            var deploymentPrivateKey = KeyCodeConverters.DeploymentPackageManagerKeyProvider.DeploymentProviderKey;
            string? encryptedConfig = deploymentConfiguration.Configuration;
            // The configuration is decrypted with a built-in provider key together with the
            // per-deployment key from the request. An empty result is treated as a failure.
            string decryptedText = _encryptionDecryption!.DecryptString(encryptedConfig, deploymentPrivateKey, deploymentKey);

            if(string.IsNullOrEmpty(decryptedText))
            {
                Logger.Error("Failed to decrypt the configuration");
                LogInstallationState(InstallerConstants.MstDataDecryptionFailed);
                return response;
            }

            MstDeploymentSettings mstDeploymentSettings;
            // The return value is ignored, and the following null check decides whether parsing
            // succeeded.
            decryptedText.TryDeserializeJson( out mstDeploymentSettings, options);
            if (mstDeploymentSettings == null)
            {
                Logger.Error("Failed to parse MST Configuration.");
                LogInstallationState(InstallerConstants.MstDataDecryptionFailed);
                return response;
            }

            // SaveOnly is passed so that the settings are stored through the shared plugin.
            var deploymentMode = EDeploymentMode.SaveOnly;
            //Passing deploymentMode as SaveOnly as save only feature
            response =  SharedPlugin!.ApplyDeploymentSettingsAsync(mstDeploymentSettings, deploymentMode).GetAsyncResult();
            return response;
        }

        /// <summary>
        /// Writes a state entry whose StatusCode reads as "code : message" and whose Time is the
        /// current Unix timestamp. The log level defaults to Critical. Decryption failures are also
        /// saved as an unencrypted deployment flag.
        /// </summary>
        private void LogInstallationState(InstallerStatus installerStatus, SystemStateLogLevel logLevel = SystemStateLogLevel.Critical)
        {
            var installationStatusInfo = new InstallationStateInfo()
            {
                StatusCode = installerStatus.StatusCode + " : " + installerStatus.StatusMessage,
                Time = DateTime.Now.ToUnixTimeStamp().ToString()
            };

            StateLogger.LogInstallerState(JsonSerializer.Serialize(installationStatusInfo), LogOwners.Installer, logLevel);

            // Record the failure when MST data decryption has failed.
            if (installerStatus == InstallerConstants.MstDataDecryptionFailed)
            {
                CentralDataStore!.SaveDeploymentDetailsAsync(EAppSetting.MstDataDecryptionFailed, true.ToString(), encrypt: false).GetAsyncResult();
            }
        }

        /// <summary>
        /// Writes an Informational entry under the FIPS owner, and only when FIPS is enabled.
        /// Otherwise it does nothing.
        /// </summary>
        private void LogFipsEnabled(bool isFipsEnabled)
        {
            if (isFipsEnabled)
            {
                var installationStatusInfo = new InstallationStateInfo()
                {
                    StatusCode = InstallerConstants.FipsEnabled.StatusCode + " : " + InstallerConstants.FipsEnabled.StatusMessage,
                    Time = DateTime.Now.ToUnixTimeStamp().ToString()
                };

                StateLogger.LogInstallerState(JsonSerializer.Serialize(installationStatusInfo), LogOwners.FIPS, SystemStateLogLevel.Informational);
            }
        }
        /// <summary>
        /// This is skipped when the state logger's exact runtime type is ConsumerStateLogger, which
        /// an exact type comparison does not extend to subclasses. It reads the _centralDataStore
        /// field, and on the only caller's path LogInstallationState has just read
        /// CentralDataStore, which fills that field.
        /// </summary>
        private void ScheduleToUploadDebugLogOnMstDeploymentFailure()
        {
            if (StateLogger?.GetType().Equals(typeof(ConsumerStateLogger)) ?? false)
            {
                return;
            }
            _centralDataStore?.SaveAppSettingValueAsync(EAppSetting.UploadDebugLogOnMstDeploymentFailed, true.ToString(), encrypt: false).GetAsyncResult();
        }

        /// <summary>
        /// A CommandCenter install returns true at once. Otherwise, a disallowed auto-upgrade or an
        /// open UI returns false, and all other cases return true. Any exception is logged and
        /// returns false.
        /// </summary>
        private bool IsSystemReadyForAutoUpgrade()
        {
            try
            {
                Logger.Info(">> IsSystemReadyForAutoUpgrade");
                var installDetails = CentralDataStore!.GetInstallDetailsAsync().GetAsyncResult();
                if (installDetails != null)
                {
                    var projectType = installDetails.ProjectType;
                    if (projectType.Equals(EProjectType.CommandCenter))
                    {
                        return true;
                    }
                }

                if (!SharedPlugin!.IsAutoUpgradeAllowedAsync().GetAsyncResult())
                {
                    Logger.Info("AcceptInstallUpdate is disabled. Hence Auto Update will not run");
                    return false;
                }
                // This blocks synchronously on the settings lookup. ConfigureAwait(false) keeps
                // the continuation off the captured context while waiting.
                var value = CentralDataStore!.GetAppSettingsValueAsync(EAppSetting.IsUIOpen).ConfigureAwait(false).GetAwaiter().GetResult();
                // The stored string is turned into a bool by the shared extension helper. An open
                // UI prevents auto-upgrade.
                bool isUiOpen = ExtensionUtility.GetBoolValueFromString(value);
                if (isUiOpen)
                {
                    Logger.Info("UI is open. Hence Auto Update will not run");
                    return false;
                }
                Logger.Info("<< IsSystemReadyForAutoUpgrade");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error occurred in IsSystemReadyForAutoUpgrade : {ex.Message}");
                return false;
            }
        }
    }
}
