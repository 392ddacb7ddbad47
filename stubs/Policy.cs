// Stand-in for the maker's policy library, which can't be had here: parses and checks this plugin's
// policy and hands data to the agent data handlers that a policy names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Jalrifen.Agent.Interfaces;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common;
using Torritix.Jalrifen.Agent.Plugin.Common.Interfaces;
using Torritix.Jalrifen.Agent.Plugin.Common.Policy;

namespace Torritix.Jalrifen.Agent.Plugin.Common.Policy
{
    /// <summary>
    /// A policy that names, by plugin id, the agent data handlers its data goes to.
    /// </summary>
    public interface IAgentDataHandlerPolicy
    {
        List<string> AgentDataHandlers { get; }
    }

    /// <summary>
    /// Checks policies against their schema; the policies here are checked as they are parsed.
    /// </summary>
    public sealed class SchemaValidator : ISchemaValidator
    {
    }
}

namespace Torritix.Jalrifen.Agent.Plugin.Common.Policy.CrashDumpAnalysis
{
    /// <summary>
    /// Version 1.0 of the crash dump analysis policy.
    /// </summary>
    public sealed class CrashDumpAnalysisPolicy_V1 : IAgentDataHandlerPolicy
    {
        [JsonProperty(Required = Required.Always)]
        public bool Enabled { get; set; }

        /// <summary>
        /// Dumps older than this many days are not analyzed; 0 or less means no limit.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int MaxCollectionDays { get; set; }

        [JsonProperty(Required = Required.Always)]
        public List<string> AgentDataHandlers { get; set; }
    }

    /// <summary>
    /// Turns a raw crash dump analysis policy into the current policy object.
    /// </summary>
    public sealed class CrashDumpAnalysisPolicyManagement
    {
        private const string PolicyVersion1 = "1.0";
        private readonly ILog _log;

        private CrashDumpAnalysisPolicyManagement(ILog log)
        {
            _log = log;
        }

        public static CrashDumpAnalysisPolicyManagement GetInstance(ILog log)
        {
            return new CrashDumpAnalysisPolicyManagement(log);
        }

        /// <summary>
        /// The parsed policy, or null when its version is unknown or its JSON lacks what the
        /// policy needs.
        /// </summary>
        public CrashDumpAnalysisPolicy_V1 ValidateAndMigrate(PluginPolicy rawPolicy)
        {
            if (rawPolicy?.PolicyVersion != PolicyVersion1)
            {
                _log?.Error($"ValidateAndMigrate - Unknown policy version {rawPolicy?.PolicyVersion}");
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<CrashDumpAnalysisPolicy_V1>(rawPolicy.Policy);
            }
            catch (Exception ex)
            {
                _log?.Error("ValidateAndMigrate - Invalid policy: " + ex.Message);
                return null;
            }
        }
    }
}

namespace Torritix.Jalrifen.Agent.Plugin.Common.Extensions
{
    /// <summary>
    /// Finds and uses the agent data handlers that a policy names.
    /// </summary>
    public static class AgentDataHandlerPolicyExtensions
    {
        public static bool HaveAgentDataHandlers(this IAgentDataHandlerPolicy policy, IAgent agent, ILog log)
        {
            return NamedAgentDataHandlers(policy, agent).Any();
        }

        /// <summary>
        /// Hands the data to each named handler that is loaded; throws when none is loaded or one
        /// fails.
        /// </summary>
        public static void ProcessData(this IAgentDataHandlerPolicy policy, string data, AgentDataType dataType, IAgent agent, ILog log)
        {
            List<IAgentDataHandler> handlers = NamedAgentDataHandlers(policy, agent);
            if (handlers.Count == 0)
            {
                throw new InvalidOperationException($"No agent data handler named by the policy is loaded for {dataType}");
            }
            foreach (IAgentDataHandler handler in handlers)
            {
                log?.Debug($"Handing {dataType} to {handler.GetType().Name}");
                handler.HandleData(data, dataType);
            }
        }

        public static void DumpAgentDataHandlerPolicy(this IAgentDataHandlerPolicy policy, ILog log, LogMsgType msgType)
        {
            log?.Info($"{msgType}: agent data handlers {string.Join(", ", policy.AgentDataHandlers)}");
        }

        private static List<IAgentDataHandler> NamedAgentDataHandlers(IAgentDataHandlerPolicy policy, IAgent agent)
        {
            return agent.FindPluginsByType(typeof(IAgentDataHandler))
                .Where(handler => policy.AgentDataHandlers.Contains(handler.GetType().GetCustomAttribute<PluginAttribute>()?.Guid, StringComparer.OrdinalIgnoreCase))
                .Cast<IAgentDataHandler>()
                .ToList();
        }
    }
}
