using System;

namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis.Utilities
{
    /// <summary>
    /// The plugin's cache: queued analyses and the last policy iteration.
    /// </summary>
    public interface ICrashDumpAnalysisDataUtility
    {
        void UpdatePluginData(Action<CrashDumpAnalysisData> update);

        TResult ReadPluginData<TResult>(Func<CrashDumpAnalysisData, TResult> read);

        void SecureSavePluginCache();
    }
}
