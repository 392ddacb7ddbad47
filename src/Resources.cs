/*
 * Holds the plugin's fixed texts as constants: one description, six state names, log messages for
 * five of those states and one for a missing agent data handler plugin. Being const, the values
 * are copied into calling code when it is compiled.
 */
namespace Torritix.Jalrifen.Agent.Plugin
{
    /// <summary>
    /// The plugin's texts for its description, states and state log messages.
    /// </summary>
    public static class Resources
    {
        public const string PluginDescriptionCrashDumpAnalysis = "Analyzes crash dumps with the debugger and uploads the findings";
        public const string ManagerStateActive = "Active";
        public const string ManagerStateStopped = "Stopped";
        public const string ManagerStateStarting = "Starting";
        public const string ManagerStateNoPolicy = "No policy";
        public const string ManagerStateDisabled = "Disabled";
        /// <summary>
        /// Unknown is the only state name here without a matching logMsg text below.
        /// </summary>
        public const string ManagerStateUnknown = "Unknown";
        public const string logMsgManagerStateActive = "Crash dump analysis is active";
        public const string logMsgManagerStateStarting = "Crash dump analysis is starting";
        public const string logMsgManagerStateStopped = "Crash dump analysis is stopped";
        public const string logMsgManagerStateNoPolicy = "Crash dump analysis has no policy";
        public const string logMsgManagerStateDisabled = "Crash dump analysis is disabled";
        public const string logMsgNoAgentDataHandlerPlugin = "No agent data handler plugin";
    }
}
