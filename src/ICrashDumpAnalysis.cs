namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis
{
    /// <summary>
    /// Called by another plugin that finds a new crash dump.
    /// </summary>
    public interface ICrashDumpAnalysis
    {
        bool Analyze(string filePath);
    }
}
