using System;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.Controller
{
    public partial class ApiMessageCommunicator
    {
        /// <summary>
        /// The self diagnosis checks run in parallel: one per agent plugin the controller calls, true when it resolves.
        /// Reading SelfDiagnosis here also sets the instance that RunSelfDiagnosisTests then uses.
        /// </summary>
        private List<Func<Dictionary<string, bool>>> GetSelfDiagnosisTests() => new()
        {
            () => PluginCheck(nameof(CentralDataStore), CentralDataStore),
            () => PluginCheck(nameof(UIPlugin), UIPlugin),
            () => PluginCheck(nameof(SharedPlugin), SharedPlugin),
            () => PluginCheck(nameof(NotificationManager), NotificationManager),
            () => PluginCheck(nameof(ServiceConfigurationMsp), ServiceConfigurationMsp),
            () => PluginCheck(nameof(SelfDiagnosis), SelfDiagnosis),
        };

        private static Dictionary<string, bool> PluginCheck(string name, object? plugin) => new() { [name] = plugin != null };
    }
}
