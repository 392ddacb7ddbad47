// Stand-in for the host program, the endpoint agent, which is not rebuilt here: it holds plugins in
// load order, starts and stops them, raises events to their registered handlers, keeps a cache
// folder and prints the plugins' states when one changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common;

namespace Stubs
{
    /// <summary>
    /// A plain agent for running plugins outside the real host.
    /// </summary>
    public sealed class StandInAgent : IAgent
    {
        private readonly List<object> _plugins = new List<object>();
        private readonly List<(string EventId, EventHandler<EventManagerArgs> Handler)> _handlers = new List<(string, EventHandler<EventManagerArgs>)>();

        public StandInAgent(string pluginCacheFolder)
        {
            PluginCacheFolder = pluginCacheFolder;
            Directory.CreateDirectory(pluginCacheFolder);
        }

        public AgentState State { get; private set; } = AgentState.Starting;

        public string PluginCacheFolder { get; }

        /// <summary>
        /// Adds a plugin after those already loaded.
        /// </summary>
        public void Load(object plugin)
        {
            _plugins.Add(plugin);
        }

        public void Start()
        {
            foreach (BaseAgentPlugin plugin in _plugins.OfType<BaseAgentPlugin>())
            {
                plugin.Start();
            }
            State = AgentState.Running;
        }

        /// <summary>
        /// Stops the plugins in reverse load order while State is Shutdown.
        /// </summary>
        public void Shutdown()
        {
            State = AgentState.Shutdown;
            foreach (BaseAgentPlugin plugin in _plugins.OfType<BaseAgentPlugin>().Reverse())
            {
                plugin.Stop();
            }
        }

        public void RaiseEvent(string eventId, EventManagerArgs args)
        {
            List<EventHandler<EventManagerArgs>> handlers;
            lock (_handlers)
            {
                handlers = _handlers.Where(entry => entry.EventId == eventId).Select(entry => entry.Handler).ToList();
            }
            foreach (EventHandler<EventManagerArgs> handler in handlers)
            {
                handler(this, args);
            }
        }

        public void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                _handlers.Add((eventId, handler));
            }
        }

        public void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                _handlers.Remove((eventId, handler));
            }
        }

        public IEnumerable<object> FindPluginsByType(Type type)
        {
            return _plugins.Where(type.IsInstanceOfType).ToList();
        }

        public void NotifyPluginStateChanged()
        {
            foreach (BaseAgentPlugin plugin in _plugins.OfType<BaseAgentPlugin>())
            {
                AgentPluginInfo info = plugin.GetAgentPluginInfo();
                Console.WriteLine($"[Agent] {info.PluginName}: {info.PluginState}");
            }
        }
    }
}
