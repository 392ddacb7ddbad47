/*
 * Records whether the debugger was found at the last dependency check, so later checks can report
 * a change.
 */
namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis
{
    public class CrashDumpAnalysisDependencies
    {
        public bool Debugger
        { get; set; }
    }
}
