/*
 * Runs CrashDumpAnalyzer on the two sample dumps that Host exposes and checks the fields it fills.
 * One test covers an application crash and one a system crash. The system-crash test reuses a
 * single analyzer to show that a system dump analysed after an application dump gets its own
 * fields with no leftover process file name, and that the first result keeps its crash type. The
 * last test changes the time zone and culture before parsing, so the session time and bias must
 * not depend on either.
 */
using System;
using System.Globalization;
using Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis;
using Xunit;

namespace CrashDumpAnalysis.Tests
{
    /// <summary>
    /// What CrashDumpAnalyzer takes from the debugger's output of the sample dumps.
    /// </summary>
    public class ParserTests
    {
        [Fact]
        public void ApplicationCrash_FieldsAndTheModulesWhoseNamesMatch()
        {
            // Analyze returns a wrapper; Data is the parsed record that every assertion reads.
            var data = new CrashDumpAnalyzer().Analyze(Host.ApplicationDump).Data;

            Assert.Equal(("Application", "User Mini Dump File with Full Memory: Only application data is available"), (data.CrashType, data.DumpTypeString));
            // Tuples compare element by element, so one Assert checks several fields and names the
            // first that differs.
            Assert.Equal(("notepad.exe", "textshaping.dll", "c0000005", 2, 4), (data.ProcessName, data.ImageName, data.ExceptionCodeStr, data.DumpClass, data.DumpType));
            Assert.Equal("um:null_pointer_read_c0000005_textshaping.dll!shapingcreatefontcachedata", data.FailureIdHashString);
            Assert.Equal("{4e1f0d4b-6a1e-2c3d-8f9a-0b1c2d3e4f50}", data.FailureIdHash);
            // Frames are joined with CRLF and the last one has no trailing line break.
            Assert.Equal("00000000`0012f000 00007ffa`12345678 : 00000000`00000000 00000000`00000001 : textshaping!ShapingCreateFontCacheData+0x42\r\n"
                + "00000000`0012f100 00007ff6`1a2b4567 : 00000000`00000000 00000000`00000000 : notepad!WinMain+0x1a2", data.StackTrace);
            Assert.Equal((@"C:\Windows\System32\notepad.exe", "10.0.19041.1", "Notepad"), (data.ProcessFileName, data.ProcessFileVersion, data.ProcessFileDescription));
            // The module list names the image TextShaping.dll: the case is ignored.
            Assert.Equal((@"C:\Windows\System32\TextShaping.dll", "10.0.19041.2", "Microsoft Corporation"), (data.ImageFileName, data.ImageFileProductVersion, data.ImageFileCompanyName));
        }

        [Fact]
        public void SystemCrash_BugCheckAndItsDetailedParagraph_AfterAnApplicationCrashOnTheSameAnalyzer()
        {
            var analyzer = new CrashDumpAnalyzer();
            var application = analyzer.Analyze(Host.ApplicationDump).Data;
            // The same instance analyses a second dump, so state from the first call must not leak
            // into this result.
            var data = analyzer.Analyze(Host.SystemDump).Data;

            Assert.Equal(("System", "BugCheck A, {0, 2, 0, fffff80312345678}", "mydriver.sys ( mydriver+1234 )"), (data.CrashType, data.BugCheckSummary, data.ProbablyCausedBy));
            Assert.Equal("IRQL_NOT_LESS_OR_EQUAL (a)\r\nAn attempt was made to access a pageable (or completely invalid) address at an\r\n"
                + "interrupt request level (IRQL) that is too high.\r\nArguments:\r\nArg1: 0000000000000000, memory referenced", data.BugCheckDetailed);
            Assert.Equal(("AV", "csrss.exe", "2.1.0.7"), (data.BugcheckStr, data.CriticalProcess, data.ImageFileVersion));
            // The application dump filled ProcessFileName on this analyzer, so null here shows it
            // was not carried over.
            Assert.Null(data.ProcessFileName);
            Assert.Equal("Application", application.CrashType);
        }

        [Fact]
        public void DebugSessionTime_IsLocalTimeWithTheNegatedUtcOffsetAsBias_InAnyCulture()
        {
            // ClearCachedData drops the cached local zone so it is read again after TZ changes.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            // German formatting uses a comma as the decimal separator and another date order, so a
            // culture-bound parse would fail or give other values.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            var data = new CrashDumpAnalyzer().Analyze(Host.ApplicationDump).Data;

            Assert.Equal(new DateTime(2026, 12, 7, 10, 20, 30, 123), data.DebugSessionTime);
            // Berlin in December is UTC+1, an offset of +60 minutes, which negated gives the
            // expected bias of -60.
            Assert.Equal(-60, data.DebugSessionTimeBias);
        }
    }
}
