using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Torritix.Client.Framework.Helper;
using Torritix.Jalrifen.Agent.Plugin.Common.Utilities;
using Torritix.Client.Framework.Common;
using dcfHelper;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis
{
    /// <summary>
    /// Calls debugging tools and parses output
    /// </summary>
    public class CrashDumpAnalyzer
    {
        /// <summary>
        /// Location of debugger - x64 location
        /// e.g. C:\Program Files (x86)\Windows Kits\10\Debuggers\x64\cdb.exe
        /// </summary>
        public static readonly string DebuggerLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), 
            "Windows Kits", "10", "Debuggers", Environment.Is64BitOperatingSystem ? "x64" : "x86", "cdb.exe");

        /// <summary>
        /// Context used for locking
        /// </summary>
        
        private static readonly object SyncObject = new object();

        /// <summary>
        /// True if debug tools location checked
        /// </summary>
        private static bool _debuggingToolsLocationChecked;

        /// <summary>
        /// True if debugging tools are installed
        /// </summary>
        private static bool _debuggingToolsInstalled;

        /// <summary>
        /// Parameters for debugger
        /// </summary>
        private const string CdbParameters = "-z \"{0}\" -c \"!analyze -v;lmv;q\"";

        /// <summary>
        /// Information about a loaded file
        /// </summary>
        public class LoadedFile
        {
            /// <summary>
            /// Gets or sets product name
            /// </summary>
            public string ProductName { get; set; }

            /// <summary>
            /// Gets or sets product version
            /// </summary>
            public string ProductVersion { get; set; }

            /// <summary>
            /// Gets or sets company name
            /// </summary>
            public string CompanyName { get; set; }

            /// <summary>
            /// Gets or sets file name
            /// </summary>
            public string FileName { get; set; }

            /// <summary>
            /// Gets or sets file version
            /// </summary>
            public string FileVersion { get; set; }

            /// <summary>
            /// Gets or sets file description
            /// </summary>
            public string FileDescription { get; set; }
        }

        // To match variable names defined in code base. Do not change
        // ReSharper disable InconsistentNaming
        // ReSharper disable MemberCanBePrivate.Global
        /// <summary>
        /// Crash type application
        /// </summary>
        public const string CrashTypeApplication = "Application";

        /// <summary>
        /// Crash type system
        /// </summary>
        public const string CrashTypeSystem = "System";

        private bool collectDumpType;
        private bool collectBugCheckDetailed;
        private bool collectStackText;
        private LoadedFile loadedFile;
        private LoadedFile processFile;
        private LoadedFile imageFile;

        // To match names defined in code base. Do not change
        // ReSharper restore InconsistentNaming
        // ReSharper restore MemberCanBePrivate.Global

        /// <summary>
        /// State enumeration
        /// </summary>
        private enum AnalysisStages
        {
            /// <summary>
            /// Loading file stage
            /// </summary>
            CrashDumpLoad = 0,

            /// <summary>
            /// Bug check analysis stage
            /// </summary>
            BugCheckAnalysis = 1,

            /// <summary>
            /// Analysis stage
            /// </summary>
            Analysis = 2,

            /// <summary>
            /// Symbol list stage
            /// </summary>
            SymbolList = 3,
        }

        /// <summary>
        /// Current stage of analysis
        /// </summary>
        private AnalysisStages _stage;

        /// <summary>
        /// Records crash dump analysis results
        /// </summary>
        private CrashDumpWrapper crashDumpWrapper;

        #region Output processing keywords

        /// <summary>
        /// Header text
        /// </summary>
        private const string OutputLoadingDumpFile = "Loading Dump File";

        /// <summary>
        /// Debugging session line
        /// </summary>
        private const string OutputDebugSessionTime = "Debug session time:";

        /// <summary>
        /// Exception output
        /// </summary>
        private const string OutputExceptionAnalysis = "*                        Exception Analysis                                   *";

        /// <summary>
        /// Bugcheck output
        /// </summary>
        private const string OutputBugcheckAnalysis = "*                        Bugcheck Analysis                                    *";

        /// <summary>
        /// BugCheck output - embedded into bug check paragraph
        /// </summary>
        private const string OutputBugCheck = "BugCheck ";

        /// <summary>
        /// BugCheck output - usually within bugchech paragraph
        /// </summary>
        private const string OutputProbablyCausedBy = "Probably caused by :";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputDumpClass = "DUMP_CLASS:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputDumpType = "DUMP_TYPE:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputBugcheckStr = "BUGCHECK_STR:";

        /// <summary>
        /// Default bucket id line
        /// </summary>
        private const string OutputDefaultBucketId = "DEFAULT_BUCKET_ID:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputProcessName = "PROCESS_NAME:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputCriticalProcessName = "CRITICAL_PROCESS:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputImageName = "IMAGE_NAME:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputExceptionCodeStr = "EXCEPTION_CODE_STR:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputStackText = "STACK_TEXT:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputFailureIdHashString = "FAILURE_ID_HASH_STRING:";

        /// <summary>
        /// Gets information 
        /// </summary>
        private const string OutputFailureIdHash = "FAILURE_ID_HASH:";

        /// <summary>
        /// Symbol listing start
        /// </summary>
        private const string OutputListModules = "start    ";

        /// <summary>
        /// Symbol image path
        /// </summary>
        private const string OutputImagePath = "Image path:";

        /// <summary>
        /// Symbol image name
        /// </summary>
        private const string OutputFileImageName = "Image name";

        /// <summary>
        /// File description line
        /// </summary>
        private const string OutputFileDescription = "FileDescription:";

        /// <summary>
        /// Version of loaded file
        /// </summary>
        private const string OutputFileVersion = "File version:";

        /// <summary>
        /// Product version
        /// </summary>
        private const string OutputProductVersion = "Product version:";

        /// <summary>
        /// Company name line
        /// </summary>
        private const string OutputCompanyName = "CompanyName:";

        /// <summary>
        /// Product name line
        /// </summary>
        private const string OutputProductName = "ProductName:";

        #endregion

        /// <summary>
        /// Checks that the debug tools are installed
        /// </summary>
        /// <returns>true if debug tools are installed</returns>
        public static bool DebuggingToolsInstalled()
        {
            // The lock makes the check-and-set a single step, so concurrent callers probe the disk
            // at most once and all see the same answer.
            lock (SyncObject)
            {
                // prevent extra work of checking file
                if (_debuggingToolsLocationChecked)
                {
                    // The result is cached for the process lifetime, so a debugger installed after
                    // the first check is not seen until restart.
                    return _debuggingToolsInstalled;
                }
                // Only existence is tested here; a file that exists but cannot run still counts as
                // installed and fails later at process start.
                _debuggingToolsInstalled = File.Exists(DebuggerLocation);
                _debuggingToolsLocationChecked = true;
                return _debuggingToolsInstalled;
            }
        }

        /// <summary>
        /// Analyze given crash dump file
        /// </summary>
        /// <param name="crashDumpLocation">file path to crash dump file</param>
        /// <returns>crash dump wrapper object</returns>
        public CrashDumpWrapper Analyze(string crashDumpLocation)
        {
            // Results and parser state from an earlier call are cleared so a second dump starts at
            // the load stage and cannot inherit the fields, process or image file of the first.
            loadedFile = null;
            processFile = null;
            imageFile = null;
            _stage = AnalysisStages.CrashDumpLoad;
            collectDumpType = collectBugCheckDetailed = collectStackText = false;
            crashDumpWrapper = new CrashDumpWrapper();

            // Validation runs before the debugger check, so a null or empty path throws even on
            // machines without the debugger.
            ValidationUtils.ThrowIfNullOrEmptyString(crashDumpLocation, nameof(crashDumpLocation), "Missing crash dump location");
            // Called for its side effect of filling the cached flag read under the lock just
            // below.
            DebuggingToolsInstalled();

            lock (SyncObject)
            {
                // if debugger is not found return
                if (!_debuggingToolsInstalled)
                {
                    // Null, not an empty wrapper, means no analysis was possible; callers must
                    // handle it.
                    return null;
                }
            }

            // if we have debugger build the analysis arguments
            string cdbArgs = string.Format(CdbParameters, crashDumpLocation.Replace("\"", string.Empty));
            // The path is recorded as given, including any quotes that were stripped from the
            // debugger argument.
            crashDumpWrapper.Data.CrashDumpLocation = crashDumpLocation;

            // capture the output from debugger
            using (Process process = new Process())
            {
                lock (SyncObject)
                {
                    // Standard output must be redirected with shell execute off, or
                    // BeginOutputReadLine cannot be used.
                    process.StartInfo = new ProcessStartInfo(DebuggerLocation, cdbArgs)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        StandardOutputEncoding = System.Text.Encoding.Default
                    };
                }
                // The handler is attached before Start so no early output lines are missed.
                process.OutputDataReceived += ParseOutputHandler;
                process.Start();
                process.BeginOutputReadLine();
                // Waiting for exit before reading the collected fields lets the asynchronous
                // handler see the last lines, including the terminating null line.
                process.WaitForExit();
            }

            // get details and icon of the process
            if (processFile != null)
            {
                // These fields are only set when the module list held an image whose name matched
                // PROCESS_NAME.
                crashDumpWrapper.Data.ProcessFileProductName = processFile.ProductName;
                crashDumpWrapper.Data.ProcessFileProductVersion = processFile.ProductVersion;
                crashDumpWrapper.Data.ProcessFileCompanyName = processFile.CompanyName;
                crashDumpWrapper.Data.ProcessFileName = processFile.FileName;
                crashDumpWrapper.Data.ProcessFileVersion = processFile.FileVersion;
                crashDumpWrapper.Data.ProcessFileDescription = processFile.FileDescription;
                
                // The file name is the image path taken from the debugger, so the icon lookup
                // depends on that path existing on this machine.
                crashDumpWrapper.Data.Base64Icon = AppIcon.GetIcon(processFile.FileName, null);
            }

            // get details of the image
            if (imageFile != null)
            {
                // The image can be the same module as the process, in which case both field groups
                // carry the same values.
                crashDumpWrapper.Data.ImageFileProductName = imageFile.ProductName;
                crashDumpWrapper.Data.ImageFileProductVersion = imageFile.ProductVersion;
                crashDumpWrapper.Data.ImageFileCompanyName = imageFile.CompanyName;
                crashDumpWrapper.Data.ImageFileName = imageFile.FileName;
                crashDumpWrapper.Data.ImageFileVersion = imageFile.FileVersion;
                crashDumpWrapper.Data.ImageFileDescription = imageFile.FileDescription;
            }

            // Each call fills and returns a wrapper of its own.
            return crashDumpWrapper;
        }

        /// <summary>
        /// Parse output from the analyzer
        /// </summary>
        /// <param name="sendingProcess">calling process</param>
        /// <param name="dataReceived">data receiver</param>
        private void ParseOutputHandler(object sendingProcess, DataReceivedEventArgs dataReceived)
        {
            // Collect the debugger output line.
            string outLine = dataReceived.Data;
            // Parsing is a forward-only state machine: load header, then bug check or exception
            // analysis, then key/value analysis, then the module list. Stages never move
            // backwards.
            switch (_stage)
            {
                    // Parsing usual preamble
                case AnalysisStages.CrashDumpLoad:
                    // The end-of-stream callback delivers null, which is also skipped here.
                    if (string.IsNullOrEmpty(outLine))
                    {
                        return;
                    }
                    // We technically don't need to process this
                    if (collectDumpType)
                    {
                        // The line right after the loading header is taken whole as the dump type
                        // text.
                        crashDumpWrapper.Data.DumpTypeString = outLine;
                        collectDumpType = false;
                    }
                    else if (outLine.StartsWith(OutputLoadingDumpFile))
                    {
                        collectDumpType = true;
                    }
                    else if(outLine.StartsWith(OutputDebugSessionTime))
                    {
                        // Used 'standard' date format to interpret output
                        string[] format = { "ddd MMM  d HH:mm:ss.fff yyyy", "ddd MMM dd HH:mm:ss.fff yyyy" };
                        // Both formats are the same length, so the first one's length fixes the
                        // slice; a single-digit day is padded with an extra space. For example
                        // "Mon Jan  5 10:20:30.123 2015" is 28 characters.
                        string str = outLine.Substring(OutputDebugSessionTime.Length + 1, format[0].Length).Trim();
                        // The debugger prints English day and month names whatever the culture.
                        crashDumpWrapper.Data.DebugSessionTime = DateTime.ParseExact(str, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal);

                        // The bias is the local UTC offset in minutes at that time, negated. For
                        // example UTC+2 gives 120, stored as -120.
                        crashDumpWrapper.Data.DebugSessionTimeBias = Convert.ToInt32(TimeZoneInfo.Local.GetUtcOffset(crashDumpWrapper.Data.DebugSessionTime).TotalMinutes);
                        crashDumpWrapper.Data.DebugSessionTimeBias *= -1; // Flip for bugcheck server
                    }
                    else if (outLine.Contains(OutputExceptionAnalysis))
                    {
                        // Application crashes skip the bug check stage and go straight to
                        // key/value parsing.
                        crashDumpWrapper.Data.CrashType = CrashTypeApplication;
                        _stage = AnalysisStages.Analysis;
                    }
                    else if (outLine.Contains(OutputBugcheckAnalysis))
                    {
                        crashDumpWrapper.Data.CrashType = CrashTypeSystem;
                        _stage = AnalysisStages.BugCheckAnalysis;
                    }
                    break;

                case AnalysisStages.BugCheckAnalysis:
                    // Blank lines are skipped without leaving this stage; only the "Probably
                    // caused by" line moves it on.
                    if (string.IsNullOrWhiteSpace(outLine))
                    {
                        break;
                    }
                    if (outLine.StartsWith(OutputBugCheck))
                    {
                        crashDumpWrapper.Data.BugCheckSummary = outLine;
                    }
                    else if (outLine.StartsWith(OutputProbablyCausedBy))
                    {
                        // The +1 skips the single space after the colon. Each Substring like this
                        // throws if the line ends right at the prefix.
                        crashDumpWrapper.Data.ProbablyCausedBy = outLine.Substring(OutputProbablyCausedBy.Length+1).Trim();
                        // If no "Probably caused by" line ever appears, every later field is
                        // missed because parsing stays in this stage.
                        _stage = AnalysisStages.Analysis;
                    }
                    break;

                case AnalysisStages.Analysis:
                    // The detail paragraph collects lines until the first blank line after some
                    // content. Banner lines starting with '*' are dropped.
                    if (collectBugCheckDetailed)
                    {
                        // We have a paragraph that usually comes after bug check 0xc
                        bool hasExistingContent = !string.IsNullOrWhiteSpace(crashDumpWrapper.Data.BugCheckDetailed);
                        if (string.IsNullOrWhiteSpace(outLine))
                        {
                            // We hit an empty line, either because the 0xc doesn't have that or
                            // we've hit the line (now) empty line after the 0xc info.
                            collectBugCheckDetailed = !hasExistingContent;
                        }
                        else if (outLine[0] != '*')
                        {
                            if (!hasExistingContent)
                            {
                                crashDumpWrapper.Data.BugCheckDetailed = outLine;
                            }
                            else
                            {
                                crashDumpWrapper.Data.BugCheckDetailed = crashDumpWrapper.Data.BugCheckDetailed + "\r\n" + outLine;
                            }
                        }
                    }
                    else if (collectStackText)
                    {
                        // The stack text ends at the first blank line.
                        if (string.IsNullOrWhiteSpace(outLine))
                        {
                            collectStackText = false;
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(crashDumpWrapper.Data.StackTrace))
                            {
                                crashDumpWrapper.Data.StackTrace = outLine;
                            }
                            else
                            {
                                crashDumpWrapper.Data.StackTrace = crashDumpWrapper.Data.StackTrace + "\r\n" + outLine;
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(outLine))
                        {
                            // Section markers are checked before the key prefixes so that their
                            // lines are not stored as values.
                            if (outLine.StartsWith(OutputStackText))
                            {
                                collectStackText = true;
                            }
                            else if (outLine.StartsWith(OutputBugcheckAnalysis))
                            {
                                collectBugCheckDetailed = true;
                            }
                            else if (outLine.StartsWith(OutputDumpClass))
                            {
                                // int.Parse throws on a value that is not decimal, for example hex
                                // output, and that aborts the handler.
                                crashDumpWrapper.Data.DumpClass = int.Parse(outLine.Substring(OutputDumpClass.Length + 1).Trim());
                            }
                            else if (outLine.StartsWith(OutputDumpType))
                            {
                                crashDumpWrapper.Data.DumpType = int.Parse(outLine.Substring(OutputDumpType.Length + 1).Trim());
                            }
                            else if (outLine.StartsWith(OutputBugcheckStr))
                            {
                                crashDumpWrapper.Data.BugcheckStr = outLine.Substring(OutputBugcheckStr.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputDefaultBucketId))
                            {
                                crashDumpWrapper.Data.DefaultBucketId = outLine.Substring(OutputDefaultBucketId.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputProcessName))
                            {
                                crashDumpWrapper.Data.ProcessName = outLine.Substring(OutputProcessName.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputCriticalProcessName))
                            {
                                crashDumpWrapper.Data.CriticalProcess = outLine.Substring(OutputCriticalProcessName.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputImageName))
                            {
                                crashDumpWrapper.Data.ImageName = outLine.Substring(OutputImageName.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputExceptionCodeStr))
                            {
                                crashDumpWrapper.Data.ExceptionCodeStr = outLine.Substring(OutputExceptionCodeStr.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputFailureIdHashString))
                            {
                                crashDumpWrapper.Data.FailureIdHashString = outLine.Substring(OutputFailureIdHashString.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputFailureIdHash))
                            {
                                crashDumpWrapper.Data.FailureIdHash = outLine.Substring(OutputFailureIdHash.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputListModules))
                            {
                                _stage = AnalysisStages.SymbolList;
                            }
                        }
                    }
                    break;
                case AnalysisStages.SymbolList:
                    if (!string.IsNullOrWhiteSpace(outLine))
                    {
                        // Module detail lines are indented, so leading spaces are removed before
                        // matching the prefixes.
                        outLine = outLine.TrimStart();
                        if (outLine.StartsWith(OutputImagePath))
                        {
                            // Each "Image path" line begins a new module record; the lines that
                            // follow fill it until the next path.
                            loadedFile = new LoadedFile
                            {
                                FileName = outLine.Substring(OutputImagePath.Length + 1).Trim()
                            };
                        }
                        else if (loadedFile != null)
                        {
                            // The "Image name" prefix has no colon, so the +1 skips the colon and
                            // the name is taken after it.
                            if (outLine.StartsWith(OutputFileImageName))
                            {
                                string imageName = outLine.Substring(OutputFileImageName.Length + 1).Trim();
                                // Only names are compared, without case; when several modules
                                // share the name, the last one listed wins.
                                if (string.Compare(imageName, crashDumpWrapper.Data.ProcessName, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    // we found process file
                                    processFile = loadedFile;
                                }

                                if (string.Compare(imageName, crashDumpWrapper.Data.ImageName, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    // We found image file.  Note... image may equal process (if app just crashes)
                                    // but not always, e.g. if the crash was in a plugin or other library
                                    imageFile = loadedFile;
                                }
                            }
                            else if (outLine.StartsWith(OutputFileVersion))
                            {
                                loadedFile.FileVersion = outLine.Substring(OutputFileVersion.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputFileDescription))
                            {
                                loadedFile.FileDescription = outLine.Substring(OutputFileDescription.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputProductVersion))
                            {
                                loadedFile.ProductVersion = outLine.Substring(OutputProductVersion.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputCompanyName))
                            {
                                loadedFile.CompanyName = outLine.Substring(OutputCompanyName.Length + 1).Trim();
                            }
                            else if (outLine.StartsWith(OutputProductName))
                            {
                                loadedFile.ProductName = outLine.Substring(OutputProductName.Length + 1).Trim();
                            }
                        }
                    }
                    break;
            }
        }
    }
}
