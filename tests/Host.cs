using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis;
using Xunit;

namespace CrashDumpAnalysis.Tests
{
    /// <summary>
    /// The plugin loaded in the stand-in agent beside a data handler and an inventory plugin, as
    /// the example loads it.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        public const string ApplicationDump = "example/dumps/application.txt";
        public const string SystemDump = "example/dumps/system.txt";

        public Host(string cacheFolder = null, bool withDataHandler = true)
        {
            Agent = new StandInAgent(cacheFolder ?? NewCacheFolder());
            if (withDataHandler)
            {
                Agent.Load(DataHandler);
            }
            Agent.Load(Inventory);
            Plugin = new CrashDumpAnalysisPlugin(Agent);
            Agent.Load(Plugin);
        }

        public StandInAgent Agent { get; }
        public StandInDataHandler DataHandler { get; } = new StandInDataHandler();
        public StandInInventoryPlugin Inventory { get; } = new StandInInventoryPlugin();
        public CrashDumpAnalysisPlugin Plugin { get; }
        public string State => Plugin.GetAgentPluginInfo().PluginState;
        public string CacheFile => Path.Combine(Agent.PluginCacheFolder, "Crash Dump Analysis Plugin.json");

        public static string NewCacheFolder() => Path.Combine("caches", Guid.NewGuid().ToString("N"));

        public static PluginPolicy Policy(long iteration, bool enabled = true, int maxCollectionDays = 0, string dataHandler = StandInDataHandler.Guid)
        {
            string policy = JsonConvert.SerializeObject(new { Enabled = enabled, MaxCollectionDays = maxCollectionDays, AgentDataHandlers = new[] { dataHandler } });
            return new PluginPolicy { PolicyVersion = "1.0", PolicyIteration = iteration, Policy = policy };
        }

        /// <summary>
        /// A copy of the application dump whose debug session was at the given time.
        /// </summary>
        public static string DumpAt(DateTime time)
        {
            string path = Path.Combine("caches", Guid.NewGuid().ToString("N") + ".txt");
            string session = "Debug session time: " + time.ToString("ddd MMM dd HH:mm:ss.fff yyyy", CultureInfo.InvariantCulture);
            Directory.CreateDirectory("caches");
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(ApplicationDump), "Debug session time: .{28}", session));
            return path;
        }

        public Host Start()
        {
            Agent.Start();
            return this;
        }

        public int Notifications(InventoryNotificationType type) => Inventory.Items.Count(n => n.type == type);

        /// <summary>
        /// Hands the policy on and waits for the plugin cycle that took it: each ends with an
        /// INVENTORY notification.
        /// </summary>
        public void SetPolicy(PluginPolicy policy, bool forceApply = false)
        {
            int before = Notifications(InventoryNotificationType.INVENTORY);
            Plugin.OnSetPolicies(policy, forceApply);
            Assert.True(Inventory.WaitFor(n => n.Count(x => x.type == InventoryNotificationType.INVENTORY) > before, Timeout));
        }

        /// <summary>
        /// Waits for the data handler's next upload and returns the results it held.
        /// </summary>
        public JArray NextUpload(int uploadsBefore)
        {
            Assert.True(DataHandler.WaitFor(uploads => uploads.Count > uploadsBefore, Timeout));
            return JArray.Parse(DataHandler.Items[uploadsBefore]);
        }

        public void Dispose()
        {
            Agent.Shutdown();
        }
    }
}
