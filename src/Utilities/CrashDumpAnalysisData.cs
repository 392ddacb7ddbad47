/*
 * Holds analyzed crash dump wrappers with a policy iteration number; the list has no setter, so
 * callers fill it in place.
 */
using Torritix.Jalrifen.Agent.Plugin.Common.Utilities;
using System.Collections.Generic;

namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis.Utilities
{
    public sealed class CrashDumpAnalysisData : IPolicyReceiverPluginData
    {
        public List<CrashDumpWrapper> EventsToReport { get; } = new List<CrashDumpWrapper>();

        public long PolicyIteration { get; set; }
    }
}
