// Stand-in for the agent framework and for the agent itself (the host program): the agent holds the plugins
// the host loads and dispatches each event by name to the handlers registered for it.
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Common
{
    public class EventManagerArgs : EventArgs
    {
        public string EventName { get; set; } = "";
        public object? Tag { get; set; }
    }

    public class AgentPluginInfo
    {
        public string PluginName { get; set; } = "";
        public Guid PluginGuid { get; set; }
        public string PluginVersion { get; set; } = "";
        public string PluginDescription { get; set; } = "";
        public string PluginApiVersion { get; set; } = "";
        public bool PluginEnabled { get; set; }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    public class PluginAttribute(string id, string name) : Attribute
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public string Version { get; set; } = "";
    }

    public class DescriptorAttribute : Attribute
    {
        public string Description { get; set; } = "";
    }

    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; } = "";
        public string Website { get; set; } = "";
        public string Support { get; set; } = "";
    }

    public class PublishedInterfaceAttribute(Type type) : Attribute
    {
        public Type Type { get; } = type;
    }

    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; } = "";
        public string Version { get; set; } = "";
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent
    {
        string ServiceName { get; }
        IEnumerable<object> Plugins { get; }
        void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);
        void UnregisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);
        void RaiseEvent(string eventName, object sender, EventManagerArgs args);
    }

    public interface IAgentPlugin
    {
        AgentPluginInfo GetAgentPluginInfo();
        void OnStartPlugin();
        void OnStopPlugin();
    }
}

namespace Torritix.Client.Framework
{
    public class Agent(string serviceName) : IAgent
    {
        private readonly Dictionary<string, List<EventHandler<EventManagerArgs>>> _handlers = new();

        public string ServiceName => serviceName;
        public List<object> Plugins { get; } = new();
        IEnumerable<object> IAgent.Plugins => Plugins;

        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var handlers)) _handlers[eventName] = handlers = new();
                handlers.Add(handler);
            }
        }

        public void UnregisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers) _handlers.GetValueOrDefault(eventName)?.Remove(handler);
        }

        public void RaiseEvent(string eventName, object sender, EventManagerArgs args)
        {
            EventHandler<EventManagerArgs>[] handlers;
            lock (_handlers) handlers = _handlers.GetValueOrDefault(eventName)?.ToArray() ?? [];
            foreach (var handler in handlers) handler(sender, args);
        }
    }
}
