// Stand-in for the maker's plugin framework (plugin base, plugin ids, inventory notifications),
// which can't be had here: small working replacements of the members this plugin calls.
using System;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.Interfaces;

namespace Torritix.Jalrifen.Agent.Plugin.Common
{
    /// <summary>
    /// Base of a plugin: Start runs OnPluginStarting, then a thread that calls OnPluginProcess
    /// whenever WakeUpEvent is set or the interval passes; Stop ends that thread, then runs
    /// OnPluginStopping.
    /// </summary>
    public abstract class BaseAgentPlugin
    {
        private static readonly TimeSpan ProcessInterval = TimeSpan.FromMinutes(1);
        private Thread _thread;
        private volatile bool _stopping;

        protected BaseAgentPlugin(IAgent agent, string shortName)
        {
            Agent = agent;
            Log = new ConsoleLog(shortName);
        }

        protected IAgent Agent { get; }

        protected ILog Log { get; }

        protected AutoResetEvent WakeUpEvent { get; } = new AutoResetEvent(false);

        protected abstract string PluginDescription { get; }

        public abstract AgentPluginInfo GetAgentPluginInfo();

        protected abstract void OnPluginStarting();

        protected abstract void OnPluginProcess();

        protected abstract void OnPluginStopping();

        public void Start()
        {
            OnPluginStarting();
            _stopping = false;
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
            WakeUpEvent.Set();
            _thread?.Join();
            OnPluginStopping();
        }

        private void Run()
        {
            while (!_stopping)
            {
                try
                {
                    OnPluginProcess();
                }
                catch (Exception ex)
                {
                    Log?.Error("Plugin cycle failed: " + ex);
                }
                WakeUpEvent.WaitOne(ProcessInterval);
            }
        }
    }

    /// <summary>
    /// Ids and API versions of the plugins.
    /// </summary>
    public static class PluginLookup
    {
        public static class CrashDumpAnalysis
        {
            public const string Guid = "{5BAA2148-66DD-4460-BFA3-E6EA38BED598}";
            public const string ApiVersion = "1.0";
        }
    }

    /// <summary>
    /// What a log message is about.
    /// </summary>
    public enum LogMsgType
    {
        TrackingPolicy
    }

    /// <summary>
    /// Hands a plugin's notifications to the inventory plugins loaded in the agent.
    /// </summary>
    public sealed class InventoryNotifier
    {
        private readonly IAgent _agent;
        private readonly string _pluginGuid;
        private readonly Func<ILog> _log;

        public InventoryNotifier(IAgent agent, AgentPluginInfo pluginInfo, string pluginGuid, Func<ILog> log)
        {
            _agent = agent;
            _pluginGuid = pluginGuid;
            _log = log;
        }

        public void NotifyInventoryPlugin(InventoryNotification notification)
        {
            var inventoryPlugins = _agent.FindPluginsByType(typeof(IInventoryPlugin)).Cast<IInventoryPlugin>().ToList();
            if (inventoryPlugins.Count == 0)
            {
                _log()?.Warning($"No inventory plugin for the {notification.type} notification");
            }
            foreach (IInventoryPlugin inventoryPlugin in inventoryPlugins)
            {
                inventoryPlugin.ReceiveNotification(_pluginGuid, notification);
            }
        }
    }
}

namespace Torritix.Jalrifen.Agent.Plugin.Common.DataModels
{
    /// <summary>
    /// Kinds of inventory notifications.
    /// </summary>
    public enum InventoryNotificationType
    {
        INVENTORY, POLICY, DEPENDENCY
    }

    /// <summary>
    /// A notification for the inventory.
    /// </summary>
    public sealed class InventoryNotification
    {
        public object NotificationPayload { get; set; }
        public InventoryNotificationType type { get; set; }
    }

    /// <summary>
    /// A value that changed, with its old and new value.
    /// </summary>
    public sealed class ChangedInfo
    {
        public ChangedInfo(string name, object oldValue, object newValue)
        {
            Name = name;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string Name { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }
}

namespace Torritix.Jalrifen.Agent.Plugin.Common.Interfaces
{
    /// <summary>
    /// The plugin that reports to the inventory server.
    /// </summary>
    public interface IInventoryPlugin
    {
        void ReceiveNotification(string pluginGuid, InventoryNotification notification);
    }

    /// <summary>
    /// Checks policies against their schema.
    /// </summary>
    public interface ISchemaValidator
    {
    }
}
