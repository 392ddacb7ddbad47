// Stand-in for the maker's agent interfaces and data models, which can't be had here: the
// contracts between the agent and its plugins that this plugin uses.
using Torritix.Jalrifen.Agent.Interfaces.DataModels;

namespace Torritix.Jalrifen.Agent.Interfaces
{
    /// <summary>
    /// A plugin that takes the policies the agent hands on from its management server.
    /// </summary>
    public interface IReceivesPolicy
    {
        void OnSetPolicies(object newPolicies, bool forceApply);

        bool IsValid(PluginPolicy rawPolicy);
    }

    /// <summary>
    /// A plugin that takes data from other plugins and sends it on; it throws when it fails.
    /// </summary>
    public interface IAgentDataHandler
    {
        void HandleData(string data, AgentDataType dataType);
    }
}

namespace Torritix.Jalrifen.Agent.Interfaces.DataModels
{
    /// <summary>
    /// Kinds of data that plugins hand to the data handlers.
    /// </summary>
    public enum AgentDataType
    {
        AGENTCRASHDUMPDATA
    }

    /// <summary>
    /// A plugin's policy as the management server sends it; Policy is JSON text.
    /// </summary>
    public sealed class PluginPolicy
    {
        public string PolicyVersion { get; set; }
        public long PolicyIteration { get; set; }
        public string Policy { get; set; }
    }

    /// <summary>
    /// A plugin's entry in the inventory.
    /// </summary>
    public sealed class AgentPluginInfo
    {
        public string PluginName { get; set; }
        public string PluginGuid { get; set; }
        public string PluginVersion { get; set; }
        public string PluginDescription { get; set; }
        public string PluginApiVersion { get; set; }
        public string PluginState { get; set; }
        public bool PluginEnabled { get; set; }
        public bool PoliciesEnforced { get; set; }
    }
}
