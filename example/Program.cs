// The host's part: the stand-in agent loads a data handler, an inventory plugin and the crash dump
// analysis plugin, hands the plugin its policy, has it analyze dumps, raises a power suspend event
// and shuts down.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Jalrifen.Agent.Interfaces;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis;

TimeSpan timeout = TimeSpan.FromSeconds(30);
var agent = new StandInAgent("cache");
var dataHandler = new StandInDataHandler();
var inventory = new StandInInventoryPlugin();
var plugin = new CrashDumpAnalysisPlugin(agent);
agent.Load(dataHandler);
agent.Load(inventory);
agent.Load(plugin);
agent.Start();

IReceivesPolicy policyReceiver = plugin;
PluginPolicy policy = JsonConvert.DeserializeObject<PluginPolicy>(File.ReadAllText("policy.json"));
Console.WriteLine($"IsValid: {policyReceiver.IsValid(policy)}");
policyReceiver.OnSetPolicies(policy, false);
inventory.WaitFor(notifications => notifications.Any(n => n.type == InventoryNotificationType.POLICY), timeout);

ICrashDumpAnalysis analysis = plugin;
int queued = 0;
foreach (string dump in args.Length > 0 ? args : new[] { "dumps/application.txt", "dumps/system.txt" })
{
    bool analyzed = analysis.Analyze(dump);
    Console.WriteLine($"Analyze(\"{dump}\"): {analyzed}");
    queued += analyzed ? 1 : 0;
}
bool uploaded = dataHandler.WaitFor(uploads => uploads.Sum(json => JArray.Parse(json).Count) >= queued, timeout);
Console.WriteLine($"Uploaded: {uploaded}");

agent.RaiseEvent("{0C8444C4-22DF-4C24-86DE-0198B828DEEF}", new PowerBroadcastEventArgs { Status = PowerBroadcastStatusChange.PBT_APMSUSPEND });
agent.Shutdown();
