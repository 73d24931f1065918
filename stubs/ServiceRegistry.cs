// Stand-in for the maker's service registry: finds a plugin the agent has loaded by a type it implements.
using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.ServiceRegistry;

public interface IPluginResolver
{
    object? GetInternalPlugin(IAgent agent, Type pluginType);
}

public class PluginResolver : IPluginResolver
{
    public object? GetInternalPlugin(IAgent agent, Type pluginType) => agent.Plugins.FirstOrDefault(pluginType.IsInstanceOfType);
}
