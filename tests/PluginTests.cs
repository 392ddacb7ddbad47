/*
 * Drives the plugin through the Host harness and its stub agent, inventory and data handler, with
 * one test for each behaviour: start, policy, analysis and upload, dependency check, suspend,
 * shutdown, inventory notification and cache reload. Tests start a Host, often give it a policy,
 * then act on host.Plugin and read what the inventory or data handler recorded. The upload test
 * uses the handler's Fail flag and its WhileRecording hook to show that results stay queued after
 * a failed hand-off and that a dump analysed during a hand-off waits for the next one. The cache
 * test disposes one Host and starts another on the same folder.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Stubs;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Xunit;

namespace CrashDumpAnalysis.Tests
{
    /// <summary>
    /// One test for each thing the plugin does, driven as the example drives it.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Event id the stub agent raises power broadcasts under; the suspend tests raise it.
        /// </summary>
        private const string PowerEvent = "{0C8444C4-22DF-4C24-86DE-0198B828DEEF}";

        [Fact]
        public void Start_ReportsNoPolicyToAgentAndInventory()
        {
            using var host = new Host();
            bool started = false;
            // Subscribed before Start so the event raised during start is seen.
            host.Plugin.PluginStarted += (sender, args) => started = true;
            host.Start();

            Assert.True(started);
            Assert.Equal("No policy", host.State);
            // Single requires exactly one INVENTORY notification after start; its payload carries
            // the reported state.
            var info = Assert.IsType<AgentPluginInfo>(host.Inventory.Items.Single(n => n.type == InventoryNotificationType.INVENTORY).NotificationPayload);
            Assert.Equal("No policy", info.PluginState);
        }

        [Fact]
        public void Policy_ExamplePolicyIsAppliedAndReported()
        {
            using var host = new Host().Start();
            // Read relative to the working directory, so the example folder must be present beside
            // the test binaries.
            PluginPolicy policy = JsonConvert.DeserializeObject<PluginPolicy>(File.ReadAllText("example/policy.json"));

            Assert.True(host.Plugin.IsValid(policy));
            host.SetPolicy(policy);

            Assert.Equal("Active", host.State);
            // Same checks reference identity: the applied policy object itself is what gets
            // reported.
            Assert.Same(policy, host.Inventory.Items.Single(n => n.type == InventoryNotificationType.POLICY).NotificationPayload);
        }

        [Fact]
        public void Analyze_QueuesTheParsedDumpAndUploadsIt()
        {
            using var host = new Host().Start();
            host.SetPolicy(Host.Policy(1));

            Assert.True(host.Plugin.Analyze(Host.ApplicationDump));

            // The argument counts uploads within this host from 0, so this waits for the first
            // one.
            var upload = host.NextUpload(0);
            // An upload is an array of results, each wrapped under the CrashDumpAnalysis key.
            Assert.Equal("notepad.exe", (string)upload.Single()["CrashDumpAnalysis"]["ProcessName"]);
        }

        [Fact]
        public void Upload_SendsAllQueuedAsOneArray_KeepsThemWhenTheHandlerThrows_ClearsThemWhenSent()
        {
            using var host = new Host().Start();
            host.SetPolicy(Host.Policy(1));
            // With Fail set, the handler throws when given data.
            host.DataHandler.Fail = true;
            host.Plugin.Analyze(Host.ApplicationDump);
            // The failed upload still carried the one queued result.
            Assert.Single(host.NextUpload(0));
            host.DataHandler.Fail = false;

            // A dump analysed while the upload is being handed on waits for the next upload.
            host.DataHandler.WhileRecording = _ => { host.DataHandler.WhileRecording = null; host.Plugin.Analyze(Host.SystemDump); };
            host.Plugin.Analyze(Host.SystemDump);
            // The second upload holds the application result kept from the failed attempt plus
            // this system dump, in queue order.
            var both = host.NextUpload(1);
            // The third upload holds only the dump analysed inside the hook.
            var last = host.NextUpload(2);

            Assert.Equal(new[] { "Application", "System" }, both.Select(result => (string)result["CrashDumpAnalysis"]["CrashType"]));
            Assert.Single(last);
        }

        [Fact]
        public void DependencyCheck_ReportsTheDebuggerFound()
        {
            using var host = new Host().Start();

            // The dependency notice may arrive after Start returns, so it is waited for with a
            // timeout.
            Assert.True(host.Inventory.WaitFor(n => n.Any(x => x.type == InventoryNotificationType.DEPENDENCY), Host.Timeout));
            var change = Assert.IsType<ChangedInfo>(host.Inventory.Items.Single(n => n.type == InventoryNotificationType.DEPENDENCY).NotificationPayload);
            // The debugger is reported as changing from not found to found.
            Assert.Equal(("Debugger", false, true), (change.Name, change.OldValue, change.NewValue));
        }

        [Fact]
        public void Suspend_SavesTheCache()
        {
            using var host = new Host().Start();
            // Start alone does not write the cache file.
            Assert.False(File.Exists(host.CacheFile));

            host.Agent.RaiseEvent(PowerEvent, new PowerBroadcastEventArgs { Status = PowerBroadcastStatusChange.PBT_APMSUSPEND });

            Assert.True(File.Exists(host.CacheFile));
        }

        [Fact]
        public void Stop_SavesTheCacheAndReportsStoppedAtShutdown()
        {
            // Not disposed with using: the agent's shutdown ends the plugin here, and the file is
            // removed by hand below.
            var host = new Host().Start();
            bool stopped = false;
            host.Plugin.PluginStopped += (sender, args) => stopped = true;

            host.Agent.Shutdown();

            Assert.True(stopped);
            Assert.True(File.Exists(host.CacheFile));
            Assert.Equal("Stopped", host.State);
            // After shutdown, the stopped state is the last inventory notification.
            var info = Assert.IsType<AgentPluginInfo>(host.Inventory.Items.Last().NotificationPayload);
            Assert.Equal("Stopped", info.PluginState);
            File.Delete(host.CacheFile);
            // A suspend after stop does not write the cache again.
            host.Agent.RaiseEvent(PowerEvent, new PowerBroadcastEventArgs { Status = PowerBroadcastStatusChange.PBT_APMSUSPEND });
            Assert.False(File.Exists(host.CacheFile));
        }

        [Fact]
        public void NotifyInventory_SendsTheCurrentState()
        {
            using var host = new Host().Start();
            host.SetPolicy(Host.Policy(1));

            host.Plugin.NotifyInventory();

            var info = Assert.IsType<AgentPluginInfo>(host.Inventory.Items.Last().NotificationPayload);
            // State, plugin GUID and version as the plugin reports them.
            Assert.Equal(("Active", "{5BAA2148-66DD-4460-BFA3-E6EA38BED598}", "1.0.0.0"), (info.PluginState, info.PluginGuid, info.PluginVersion));
        }

        [Fact]
        public void Cache_QueuedResultsAndPolicyIterationLoadBackAfterRestart()
        {
            // Both hosts share this folder, so the second one finds what the first one saved.
            string cacheFolder = Host.NewCacheFolder();
            using (var before = new Host(cacheFolder).Start())
            {
                before.SetPolicy(Host.Policy(5));
                // The failed upload leaves the analysed result queued when the first host is
                // disposed.
                before.DataHandler.Fail = true;
                before.Plugin.Analyze(Host.ApplicationDump);
                before.NextUpload(0);
            }
            using var after = new Host(cacheFolder).Start();

            // The saved iteration is applied again while the state is NoPolicy.
            after.SetPolicy(Host.Policy(5));
            Assert.Equal("Active", after.State);
            // True because the reloaded queue is not empty.
            Assert.True(after.Plugin.UploadData());
            Assert.Equal("notepad.exe", (string)after.NextUpload(0).Single()["CrashDumpAnalysis"]["ProcessName"]);
        }
    }
}
