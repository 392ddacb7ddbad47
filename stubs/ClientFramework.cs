// Stand-in for the maker's client framework (logging, agent contract, events, attributes,
// validation), which can't be had here: small working replacements of the members this plugin calls.
using System;
using System.Collections.Generic;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// A plugin's log.
    /// </summary>
    public interface ILog
    {
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }

    /// <summary>
    /// Writes each log line to the console, tagged with the plugin's short name.
    /// </summary>
    public sealed class ConsoleLog : ILog
    {
        private readonly string _name;

        public ConsoleLog(string name)
        {
            _name = name;
        }

        public void Trace(string message) => Write("TRACE", message);
        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Warning(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{_name}] {level}: {message}");
        }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Names a plugin: its id and display name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public string Guid { get; }
        public string Name { get; }
        public string Version { get; set; }
    }

    /// <summary>
    /// A plugin that this plugin needs loaded beside it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}

namespace Torritix.Client.Framework.Helper
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class ValidationUtils
    {
        public static void ThrowIfNullOrEmptyString(string value, string paramName, string message)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(message, paramName);
            }
        }
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    using Torritix.Client.Framework.Interfaces.AgentEvents;

    /// <summary>
    /// The agent's run state.
    /// </summary>
    public enum AgentState
    {
        Starting, Running, Shutdown
    }

    /// <summary>
    /// What the agent offers its plugins.
    /// </summary>
    public interface IAgent
    {
        AgentState State { get; }

        /// <summary>
        /// The folder where the plugins keep their caches.
        /// </summary>
        string PluginCacheFolder { get; }

        void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);

        void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);

        /// <summary>
        /// The loaded plugins that can be assigned to the type, in load order.
        /// </summary>
        IEnumerable<object> FindPluginsByType(Type type);

        void NotifyPluginStateChanged();
    }
}

namespace Torritix.Client.Framework.Interfaces.AgentEvents
{
    /// <summary>
    /// Data of an event that the agent raises.
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
    }

    /// <summary>
    /// Windows power broadcast codes.
    /// </summary>
    public enum PowerBroadcastStatusChange
    {
        PBT_APMSUSPEND = 4
    }

    /// <summary>
    /// A power change of the system.
    /// </summary>
    public sealed class PowerBroadcastEventArgs : EventManagerArgs
    {
        public PowerBroadcastStatusChange Status { get; set; }
    }
}
