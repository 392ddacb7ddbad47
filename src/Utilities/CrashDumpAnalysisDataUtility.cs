/*
 * Ties the shared plugin data utility base to CrashDumpAnalysisData, handing the agent and log
 * straight to the base constructor.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Jalrifen.Agent.Plugin.Common.Utilities;

namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis.Utilities
{
    public sealed class CrashDumpAnalysisDataUtility : BasePluginDataUtility<CrashDumpAnalysisData>, ICrashDumpAnalysisDataUtility
    {

        /// <summary>
        /// Fixed text the base class receives as this plugin's cache identifier.
        /// </summary>
        protected override string PluginCacheIdentifier => "Crash Dump Analysis Plugin";
        
        public CrashDumpAnalysisDataUtility(IAgent p_agent, ILog p_log) : base(p_agent, p_log)
        {
        }


    }
}
