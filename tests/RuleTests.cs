/*
 * Checks the guards around the plugin's main calls: when Analyze refuses a dump, which policies
 * are applied, skipped or rejected, when UploadData sends nothing, and which state is reported
 * when no data handler is loaded. Each test builds its own Host. Policies come from Host.Policy
 * with an iteration and optional settings. Outcomes are read from return values, host.State and
 * the POLICY notifications in the inventory.
 */
using System;
using System.Linq;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Xunit;

namespace CrashDumpAnalysis.Tests
{
    /// <summary>
    /// The rules that Analyze, the policy, the upload and the start rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Analyze_FalseWithoutPolicy_WhenDisabled_ForAnEmptyPath_AndForDumpsOlderThanTheLimit()
        {
            using var host = new Host().Start();
            // No policy has been set yet.
            Assert.False(host.Plugin.Analyze(Host.ApplicationDump));

            host.SetPolicy(Host.Policy(1, enabled: false));
            Assert.False(host.Plugin.Analyze(Host.ApplicationDump));

            // Iteration 2 is newer than 1, so this policy replaces the disabled one.
            host.SetPolicy(Host.Policy(2, maxCollectionDays: 1));
            Assert.False(host.Plugin.Analyze(""));
            // The sample dump is older than one day and is refused, while a dump stamped now
            // passes.
            Assert.False(host.Plugin.Analyze(Host.ApplicationDump));
            Assert.True(host.Plugin.Analyze(Host.DumpAt(DateTime.Now)));
        }

        [Fact]
        public void Policy_OlderIterationSkippedUnlessForced()
        {
            using var host = new Host().Start();

            host.SetPolicy(Host.Policy(2));
            // Iteration 1 is older than the applied 2, so it is skipped and not reported.
            host.SetPolicy(Host.Policy(1));
            // A policy handed on while the one before is being applied is applied next.
            host.Inventory.WhileRecording = _ => { host.Inventory.WhileRecording = null; host.Plugin.OnSetPolicies(Host.Policy(3), false); };
            host.SetPolicy(Host.Policy(1), forceApply: true);
            host.Inventory.WaitFor(n => n.Count(x => x.type == InventoryNotificationType.POLICY) == 3, Host.Timeout);

            var applied = host.Inventory.Items.Where(n => n.type == InventoryNotificationType.POLICY);
            // 2 is applied, the unforced 1 is skipped, the forced 1 is applied, then 3 follows as
            // the newest.
            Assert.Equal(new long[] { 2, 1, 3 }, applied.Select(n => ((PluginPolicy)n.NotificationPayload).PolicyIteration));
        }

        [Theory]
        [InlineData("1.0", "{ \"Enabled\": true, ")]
        [InlineData("2.0", null)]
        public void Policy_InvalidIsRejectedAndLeavesPolicyAndState(string version, string json)
        {
            using var host = new Host().Start();
            host.SetPolicy(Host.Policy(1));
            PluginPolicy invalid = Host.Policy(2);
            invalid.PolicyVersion = version;
            invalid.Policy = json ?? invalid.Policy;

            Assert.False(host.Plugin.IsValid(invalid));
            host.SetPolicy(invalid);

            Assert.Equal("Active", host.State);
            // Only the first valid policy was ever reported.
            Assert.Equal(1, host.Notifications(InventoryNotificationType.POLICY));
        }

        [Fact]
        public void Upload_SendsNothingWhenNothingIsQueuedOrNoNamedHandlerIsLoaded()
        {
            using var host = new Host().Start();
            host.SetPolicy(Host.Policy(1));
            // Nothing has been analysed, so nothing is queued.
            Assert.False(host.Plugin.UploadData());

            // This policy names a handler other than the one the host loaded, so the queued result
            // has nowhere to go.
            host.SetPolicy(Host.Policy(2, dataHandler: "{00000000-0000-0000-0000-000000000000}"));
            Assert.True(host.Plugin.Analyze(Host.ApplicationDump));
            Assert.False(host.Plugin.UploadData());

            // The loaded handler received nothing in either case.
            Assert.Empty(host.DataHandler.Items);
        }

        [Fact]
        public void Start_WithoutDataHandler_ReportsIt()
        {
            // The host starts the plugin without loading any data handler.
            using var host = new Host(withDataHandler: false).Start();

            Assert.Equal("No agent data handler plugin", host.State);
        }
    }
}
