using System;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis
{
    /// <summary>
    /// Wraps crash dump analysis provided by the debugger
    /// </summary>
    [JsonObject]
    public class CrashDumpWrapper
    {
        /// <summary>
        /// Gets or sets crash dump data
        /// </summary>
        [JsonProperty(PropertyName = "CrashDumpAnalysis")]
        public CrashDumpData Data { get; set; } = new CrashDumpData();

        /// <summary>
        /// Holds crash dump data
        /// </summary>
        [JsonObject]
        public class CrashDumpData
        {

            // These references must not change.  They should always match what is
            // coming from CDB.exe/windbg.exe.  They're intentionally missing
            // documentation as they don't need to be referenced and their definition
            // may have been changed by the crash dump bucketing server.
            // Changing these names is changing a wire protocol.
            // ReSharper disable MemberCanBePrivate.Global
            // ReSharper disable UnusedAutoPropertyAccessor.Global
#pragma warning disable 1591
            /// <summary>
            /// Gets or sets CrashDumpLocation
            /// </summary>
            public string CrashDumpLocation { get; set; }

            /// <summary>
            /// This holds local time parsed from the debugger header; the bias below gives its
            /// offset.
            /// </summary>
            public DateTime DebugSessionTime { get; set; }

            /// <summary>
            /// This is minutes to add to local time to reach UTC, the negated local offset.
            /// </summary>
            public int DebugSessionTimeBias { get; set; }

            /// <summary>
            /// This is either "Application" or "System", or null when neither analysis banner was
            /// seen.
            /// </summary>
            public string CrashType { get; set; }

            public string DumpTypeString { get; set; }

            public string BugCheckSummary { get; set; }

            public string ProbablyCausedBy { get; set; }

            /// <summary>
            /// This stays 0 when the DUMP_CLASS line is absent.
            /// </summary>
            public int DumpClass { get; set; }

            public int DumpType { get; set; }

            public string BugCheckDetailed { get; set; }

            public string BugcheckStr { get; set; }

            public string DefaultBucketId { get; set; }

            public string ExceptionCodeStr { get; set; }

            public string ProcessName { get; set; }
            public string ProcessFileProductName { get; set; }
            public string ProcessFileProductVersion { get; set; }
            public string ProcessFileCompanyName { get; set; }
            public string ProcessFileName { get; set; }
            public string ProcessFileVersion { get; set; }
            public string ProcessFileDescription { get; set; }
            /// <summary>
            /// This is never set by the analyzer and is serialized as null.
            /// </summary>
            public string ProcessFileProductCode { get; set; }

            public string CriticalProcess { get; set; }

            public string ImageName { get; set; }
            public string ImageFileProductName { get; set; }
            public string ImageFileProductVersion { get; set; }
            public string ImageFileCompanyName { get; set; }
            public string ImageFileName { get; set; }
            public string ImageFileVersion { get; set; }
            public string ImageFileDescription { get; set; }
            /// <summary>
            /// This is never set by the analyzer and is serialized as null.
            /// </summary>
            public string ImageFileProductCode { get; set; }

            public string FailureIdHashString { get; set; }

            public string FailureIdHash { get; set; }

            public string StackTrace { get; set; }

            public string Base64Icon { get; set; }

            /// <summary>
            /// This defaults to 3 on every new instance and is sent with the data.
            /// </summary>
            public int Version { get; set; } = 3;
#pragma warning restore 1591
            // ReSharper restore MemberCanBePrivate.Global
            // ReSharper restore UnusedAutoPropertyAccessor.Global
        }


    }
}
