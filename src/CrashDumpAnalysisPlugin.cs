/*
 * Analyzes crash dump files when asked, queues the results in a plugin cache and uploads them in
 * batches to agent data handlers, as allowed by the current policy. OnSetPolicies only stores a
 * pending policy and signals WakeUpEvent. OnPluginProcess then either applies that policy through
 * ProcessPolicy or, while the plugin is Active, calls UploadData, followed by a debugger check at
 * most once a day. Analyze runs on its caller's thread, appends to the cache and signals
 * WakeUpEvent so an upload can follow. _syncObject guards the policy, the pending policy and the
 * manager state. OnPluginStarting must run first, because it creates the cache utility and the
 * notifier that the other methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Jalrifen.Agent.Interfaces;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis.Utilities;
using Torritix.Jalrifen.Agent.Plugin.Common;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.Extensions;
using Torritix.Jalrifen.Agent.Plugin.Common.Interfaces;
using Torritix.Jalrifen.Agent.Plugin.Common.Policy;
using Torritix.Jalrifen.Agent.Plugin.Common.Policy.CrashDumpAnalysis;
using Torritix.Jalrifen.Agent.Plugin.Common.Utilities;
using static Torritix.Jalrifen.Agent.Plugin.Resources;

namespace Torritix.Jalrifen.Agent.Plugin.CrashDumpAnalysis
{
    [Plugin("{5BAA2148-66DD-4460-BFA3-E6EA38BED598}", "Crash Dump Analysis Plugin", Version = "1.0")]
    [PluginRequires(Id = "{D766AAC8-8BFD-4696-9CBD-5FB5B8354C88}", Version = "1.0")]
    [PluginRequires(Id = "{6D5932FF-4BB6-47E7-B486-D233E7991ABC}", Version = "1.0")]
    public sealed class CrashDumpAnalysisPlugin : BaseAgentPlugin, ICrashDumpAnalysis, IReceivesPolicy
    {
        /// <summary>
        /// Lifecycle state reported to the agent through GetAgentPluginInfo. Only SetManagerState
        /// assigns it, and only Active lets OnPluginProcess upload.
        /// </summary>
        public enum ManagerState
        {
            Stopped = 0, Starting, Active, NoAgentDataHandlerPlugin, NoPolicy, Disabled
        }

        /// <summary>
        /// Created in OnPluginStarting; Analyze, UploadData, ProcessPolicy and the suspend and stop
        /// handlers dereference it, so they depend on start having run.
        /// </summary>
        private ICrashDumpAnalysisDataUtility _crashDumpAnalysisDataUtility;
        /// <summary>
        /// Guards _policy, _newPluginPolicy, _forceApplyPolicies and _managerState. Monitor locks
        /// are reentrant, so SetManagerState and UploadData can lock it again while a caller
        /// already holds it.
        /// </summary>
        private readonly object _syncObject = new();
        private readonly ISchemaValidator _schemaValidator;
        private readonly string _pluginFileVersion;

        /// <summary>
        /// Set to DateTime.MinValue on start, so the first OnPluginProcess that reaches the
        /// dependency check runs it immediately.
        /// </summary>
        private DateTime lastTimeDependenciesWereChecked;
        /// <summary>
        /// 86400 seconds, so the debugger check repeats at most once every 24 hours.
        /// </summary>
        private int secondsBetweenDepChecks = 86400;
        /// <summary>
        /// Last reported debugger state. It starts false, so a debugger found on the first check
        /// produces a change notification.
        /// </summary>
        private readonly CrashDumpAnalysisDependencies dmpAnalysisDeps = new CrashDumpAnalysisDependencies();
        private InventoryNotifier _notifier;
        private ManagerState _managerState = ManagerState.Stopped;
        /// <summary>
        /// Pending policy written by OnSetPolicies; OnPluginProcess takes it and clears it under
        /// the lock.
        /// </summary>
        private PluginPolicy _newPluginPolicy = null;
        /// <summary>
        /// Lets ProcessPolicy reapply a policy whose iteration is not newer than the cached one.
        /// </summary>
        private bool _forceApplyPolicies = false;
        /// <summary>
        /// Validated policy in force. It stays null until the first policy is applied, and while it
        /// is null Analyze and UploadData skip their work.
        /// </summary>
        private CrashDumpAnalysisPolicy_V1 _policy = null;

        /// <summary>
        /// Reads the assembly file version used in inventory reports and subscribes to power
        /// events. A failure to read the version is logged and rethrown, so construction fails.
        /// </summary>
        public CrashDumpAnalysisPlugin(IAgent agent) : base(agent, "CRASHDMP")
        {

            _schemaValidator = new SchemaValidator();

            try
            {
                FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                _pluginFileVersion = fileInfo.FileVersion;
            }
            catch (Exception ex)
            {
                Log?.Error($"{nameof(CrashDumpAnalysisPlugin)}: Exception: " + ex.Message);
                Log?.Trace($"{nameof(CrashDumpAnalysisPlugin)}: Stack Trace: " + ex.StackTrace);
                throw;
            }

            Agent.RegisterForEvent("{0C8444C4-22DF-4C24-86DE-0198B828DEEF}", OnPowerBroadcastEvent);
        }

        /// <summary>
        /// Returns true only when a dump was analyzed, passed the age limit and was queued in the
        /// cache; every skip and every exception returns false. The policy checks take the lock,
        /// but the slow analysis runs outside it, so OnSetPolicies and GetAgentPluginInfo are not
        /// held up meanwhile.
        /// </summary>
        public bool Analyze(string filePath)
        {
            // Declared outside the try block so the catch can name the file once it has been
            // extracted; it stays null if validation throws first.
            string filename = null;
            try
            {
                ValidationUtils.ThrowIfNullOrEmptyString(filePath, nameof(filePath), "Missing filename for crash dump analysis");
                filename = Path.GetFileName(filePath);

                lock (_syncObject)
                {
                    if (_policy == null)
                    {
                        Log.Info($"Skipping analysis of {filename} since there is no policy yet");
                        return false;
                    }

                    if (!_policy.Enabled)
                    {
                        Log.Debug($"Skipping analysis of {filename} since policy is disabled");
                        return false;
                    }
                }

                if (!CrashDumpAnalyzer.DebuggingToolsInstalled())
                {
                    Log.Debug($"Skipping analysis of {filename} since debugging tools are not installed");
                    return false;
                }

                var start = DateTime.Now;

                CrashDumpAnalyzer analyzer = new CrashDumpAnalyzer();
                // A null result means no data was produced; the elapsed time is logged and nothing
                // is cached.
                CrashDumpWrapper crashDumpData = analyzer.Analyze(filePath);
                if (crashDumpData == null)
                {
                    Log.Info($"Unable to analyze {filename} in {(DateTime.Now - start).TotalSeconds} seconds");
                    return false;
                }

                // _policy is read again because ProcessPolicy may have replaced it during
                // analysis. ProcessPolicy never resets it to null, so it is still non-null here.
                lock (_syncObject)
                {
                    // Zero or less turns the age limit off. Example: with a limit of 7 and a debug
                    // session 10 days ago, the age is 10 days, which is more than 7, so the dump
                    // is dropped.
                    if (_policy.MaxCollectionDays > 0)
                    {
                        var age = DateTime.Now - crashDumpData.Data.DebugSessionTime;
                        if (age > new TimeSpan(_policy.MaxCollectionDays, 0, 0, 0))
                        {
                            Log.Debug($"Skipping analysis of {filename} since the crash dump is {age.TotalDays} old and the limit is {_policy.MaxCollectionDays}");
                            return false;
                        }
                    }
                }

                // Queues the result, saves the cache, then signals WakeUpEvent so the processing
                // loop can upload the new event.
                _crashDumpAnalysisDataUtility.UpdatePluginData(
                    (CrashDumpAnalysisData cache) => { cache.EventsToReport.Add(crashDumpData); });
                Log.Info($"Finished analyzing {filename} in {(DateTime.Now - start).TotalSeconds} seconds");
                _crashDumpAnalysisDataUtility.SecureSavePluginCache();
                WakeUpEvent.Set();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failure while performing the crash dump analysis" + (string.IsNullOrWhiteSpace(filename) ? "." : $" on {filename}."));
                Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends every cached event in one batch and removes the sent ones from the cache only after
        /// ProcessData returns without throwing, so a failed send keeps the events for a later retry.
        /// </summary>
        public bool UploadData()
        {
            // The lambda copies the list, so the upload works on a snapshot while Analyze may keep
            // appending to the cache.
            List<CrashDumpWrapper> events = _crashDumpAnalysisDataUtility.ReadPluginData(
                (CrashDumpAnalysisData cache) => { return new List<CrashDumpWrapper>(cache.EventsToReport); });

            // An empty cache returns false, the same as a skipped upload.
            if (events.Count == 0)
            {
                Log.Debug("Nothing to upload at this time");
                return false;
            }

            lock (_syncObject)
            {
                if (_policy == null)
                {
                    Log.Info("Skipping upload since there is no policy yet");
                    return false;
                }

                // Without a matching data handler the events stay cached until a later cycle.
                if (!_policy.HaveAgentDataHandlers(Agent, Log))
                {
                    Log.Info("UploadData - Skipping upload since unable to find correct AgentDataHandler");
                    return false;
                }
            }

            bool bRC = false;

            try
            {
                // Null members are left out, and DateTime values are written without time zone
                // conversion.
                string jsonData = JsonConvert.SerializeObject(events, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
                });
                jsonData = jsonData.Replace("Â®", "®");
                lock (_policy)
                {
                    _policy.ProcessData(jsonData, AgentDataType.AGENTCRASHDUMPDATA, Agent, Log);
                }
                // Events that Analyze adds after the read stay for the next upload.
                _crashDumpAnalysisDataUtility.UpdatePluginData(
                    (CrashDumpAnalysisData cache) => { cache.EventsToReport.RemoveAll(events.Contains); });
                _crashDumpAnalysisDataUtility.SecureSavePluginCache();

                bRC = true;
            }
            catch (Exception ex)
            {
                Log.Error("Failure processing data " + ex.Message);
                Log.Trace(ex.ToString());
            }

            return bRC;
        }

        /// <summary>
        /// Stores the policy and wakes the worker; validation and application happen later in
        /// ProcessPolicy. A second call before then overwrites both the policy and the force flag,
        /// so only the latest is applied.
        /// </summary>
        public void OnSetPolicies(object newPolicies, bool forceApply)
        {
            if (newPolicies == null)
            {
                Log?.Error("OnSetPolicies - newPolicies is null");
                return;
            }
            if (newPolicies is PluginPolicy newPolicyObject)
            {
                lock (_syncObject)
                {
                    _newPluginPolicy = newPolicyObject;
                    _forceApplyPolicies = forceApply;
                }
                Log?.Info("OnSetPolicies - newPolicies set");
                WakeUpEvent.Set();
            }
            else
            {
                Log?.Error("OnSetPolicies - newPolicies is wrong type");
            }            
        }

        /// <summary>
        /// Only checks that validation yields a policy. The result is discarded, and no plugin
        /// field changes.
        /// </summary>
        public bool IsValid(PluginPolicy rawPolicy)
        {
            return CrashDumpAnalysisPolicyManagement.GetInstance(Log).ValidateAndMigrate(rawPolicy) != null;
        }

        public event EventHandler PluginStarted;

        public event EventHandler PluginStopped;

        protected override string PluginDescription => PluginDescriptionCrashDumpAnalysis;

        /// <summary>
        /// Applies a policy when its iteration is newer than the cached one, when the plugin is
        /// still in NoPolicy, or when forcing is on. Applying means validating it, installing it as
        /// _policy, moving to Active, saving its iteration and notifying inventory.
        /// </summary>
        private void ProcessPolicy(PluginPolicy newPluginPolicy)
        {

            if (newPluginPolicy == null)
            {
                Log?.Info("ProcessPolicy - newPluginPolicy is null");
                SetManagerState(ManagerState.Disabled);
                return;
            }

            Log?.Info($"ProcessPolicy - Processing policy PolicyVersion: {newPluginPolicy.PolicyVersion}, PolicyIteration: {newPluginPolicy.PolicyIteration}");

            // Only process the latest policies unless we are forcing a redo
            long lastPolicyIteration = _crashDumpAnalysisDataUtility.ReadPluginData((CrashDumpAnalysisData cache) => { return cache.PolicyIteration; });
            // Example: cached iteration 5 and incoming 5, with the plugin Active and no force, is
            // skipped. The same policy while in NoPolicy is applied, so after a restart a cached
            // iteration does not block the first policy. Disabled and NoAgentDataHandlerPlugin get
            // no such exemption.
            if (
                newPluginPolicy.PolicyIteration <= lastPolicyIteration
                && _managerState != ManagerState.NoPolicy 
                && !_forceApplyPolicies
                )
            {
                Log?.Info("ProcessPolicy - Skipping policy process");
                return;
            }
            try
            {
                Log?.Info("ProcessPolicy - Processing policy: " + newPluginPolicy.Policy);

                // When validation returns null, the state and the cached iteration stay as they
                // were, so a resend with the same iteration is tried again.
                CrashDumpAnalysisPolicy_V1 policy = CrashDumpAnalysisPolicyManagement.GetInstance(Log).ValidateAndMigrate(newPluginPolicy);

                if (policy == null)
                {
                    Log?.Error("ProcessPolicy - Failed to deserialize policy");
                    return;
                }

                // The policy and the Active state change under one lock, so readers do not see
                // Active with an older policy; SetManagerState reenters the lock.
                lock (_syncObject)
                {
                    _policy = policy;
                    _policy.DumpAgentDataHandlerPolicy(Log, LogMsgType.TrackingPolicy);

                    // Update Manager State
                    SetManagerState(ManagerState.Active);
                }

                // The iteration is saved only after the policy is installed, which makes later
                // copies of it skip.
                _crashDumpAnalysisDataUtility.UpdatePluginData(
                    (CrashDumpAnalysisData cache) => { cache.PolicyIteration = newPluginPolicy.PolicyIteration; });
                _crashDumpAnalysisDataUtility.SecureSavePluginCache();

                // Notify inventory.
                var notif = new InventoryNotification { NotificationPayload = newPluginPolicy, type = InventoryNotificationType.POLICY };
                _notifier?.NotifyInventoryPlugin(notif);
            }
            catch (Exception ex)
            {
                Log?.Error("ProcessPolicy - Error " + ex.Message);
                Log?.Trace(ex.ToString());
                // If the exception comes after _policy was replaced, that policy stays installed
                // while the state becomes Disabled. This stops uploads, but Analyze still runs,
                // because it checks only the policy.
                SetManagerState(ManagerState.Disabled);
            }
        }

        /// <summary>
        /// Looks for the debugger file and sends a DEPENDENCY notification only when availability
        /// differs from the stored value; an exception during the check counts as no debugger.
        /// Example: if the first check finds it, the payload is ChangedInfo("Debugger", false,
        /// true).
        /// </summary>
        private void CheckDependencies()
        {
            Log?.Trace("CheckDependencies (begin)");

            bool hasDebugger = false;

            try
            {
                if (File.Exists(CrashDumpAnalyzer.DebuggerLocation))
                {
                    hasDebugger = true;
                }
            }
            catch (Exception ex)
            {
                Log?.Error($"{nameof(CrashDumpAnalysisPlugin)}-{nameof(CheckDependencies)}: Exception occurred during debugger installation check: {ex.Message}");
                Log?.Trace($"{nameof(CrashDumpAnalysisPlugin)}-{nameof(CheckDependencies)}: Stack Trace: {ex.StackTrace}");
            }

            // Notify if necessary.
            if (hasDebugger != dmpAnalysisDeps.Debugger)
            {
                var notif = new InventoryNotification { type = InventoryNotificationType.DEPENDENCY, NotificationPayload = new ChangedInfo("Debugger", dmpAnalysisDeps.Debugger, hasDebugger) };
                _notifier?.NotifyInventoryPlugin(notif);
                dmpAnalysisDeps.Debugger = hasDebugger;
            }

            if (dmpAnalysisDeps.Debugger)
            {
                Log?.Trace("CheckDependencies: Debugger is available");
            }
            else
            {
                Log?.Warning("CheckDependencies: Debugger is unavailable");
            }

            Log?.Debug("CheckDependencies (end)");
        }

        /// <summary>
        /// Sends the current plugin info. Before start _notifier is null, so nothing is sent.
        /// </summary>
        public void NotifyInventory()
        {
            AgentPluginInfo agentPluginInfo = GetAgentPluginInfo();
            var notif = new InventoryNotification { NotificationPayload = agentPluginInfo, type = InventoryNotificationType.INVENTORY };
            _notifier?.NotifyInventoryPlugin(notif);
        }

        /// <summary>
        /// Each cycle either applies a pending policy and returns, skipping the upload and
        /// dependency check for that cycle, or uploads when Active and then runs the daily
        /// dependency check.
        /// </summary>
        protected override void OnPluginProcess()
        {
            // Read without the lock as a quick test; the value is read and cleared under the lock
            // below.
            if (_newPluginPolicy != null)
            {
                PluginPolicy newPluginPolicy;
                lock (_syncObject)
                {
                    // Taken and cleared under the lock that OnSetPolicies writes it with, so a
                    // policy set meanwhile waits for the next cycle instead of being lost.
                    newPluginPolicy = _newPluginPolicy;
                    _newPluginPolicy = null;
                }
                ProcessPolicy(newPluginPolicy);
                NotifyInventory();
                return;
            }
            else
            {
                // UploadData runs while this lock is held, so Analyze's policy checks and
                // OnSetPolicies wait for the upload to finish.
                lock (_syncObject)
                {
                    if (_managerState == ManagerState.Active)
                    {
                        UploadData();
                    }
                }
            }
            // Example: after a check at 10:00 the next one is due at 10:00 the following day; from
            // MinValue the threshold has already passed.
            DateTime dependencyCheckForcedBy = lastTimeDependenciesWereChecked.AddSeconds(secondsBetweenDepChecks);
            if (DateTime.Now >= dependencyCheckForcedBy)
            {
                CheckDependencies();
                lastTimeDependenciesWereChecked = DateTime.Now;
            }
            else
            {
                Log?.Trace($"Next dependency check will occur on/after {dependencyCheckForcedBy}.");
            }
        }

        /// <summary>
        /// Creates the cache utility and notifier before anything else. It then sets
        /// NoAgentDataHandlerPlugin when no data handler exists, and otherwise NoPolicy. An
        /// exception is only logged, which can leave the state at Starting.
        /// </summary>
        protected override void OnPluginStarting()
        {
            SetManagerState(ManagerState.Starting);

            try
            {
                _crashDumpAnalysisDataUtility = new CrashDumpAnalysisDataUtility(Agent, Log);

                _notifier = new InventoryNotifier(Agent, GetAgentPluginInfo(), PluginLookup.CrashDumpAnalysis.Guid, () => { return Log; });

                // verify we have an Agent Data Handler
                if (!Agent.FindPluginsByType(typeof(IAgentDataHandler)).Any())
                {
                    Log.Error("OnPluginStarting - No Agent Data Handlers");

                    SetManagerState(ManagerState.NoAgentDataHandlerPlugin);
                }

                // Update Manager State
                if (_managerState == ManagerState.Starting)
                {
                    SetManagerState(ManagerState.NoPolicy);
                }

                lastTimeDependenciesWereChecked = DateTime.MinValue;
                NotifyInventory();
                PluginStarted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("Failure during plugin start");
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// On suspend it saves the cache so queued events and the policy iteration are written out;
        /// other statuses are only logged.
        /// </summary>
        private void OnPowerBroadcastEvent(object sender, EventManagerArgs e)
        {
            if (e is not PowerBroadcastEventArgs eventArgs)
            {
                Log?.Error($"{nameof(OnPowerBroadcastEvent)}: args is not valid.");
                return;
            }

            Log?.Debug($"{nameof(OnPowerBroadcastEvent)}: Status = {eventArgs.Status}");
            if (eventArgs.Status == PowerBroadcastStatusChange.PBT_APMSUSPEND)
            {
                Log?.Trace($"{nameof(OnPowerBroadcastEvent)}: Plugin is entering into suspension. Saving Cache.");
                try
                {
                    _crashDumpAnalysisDataUtility.SecureSavePluginCache();
                }
                catch (Exception ex)
                {
                    Log?.Error($"{nameof(OnPowerBroadcastEvent)}: Failed saving plugin cache during suspension. Exception: {ex.Message}");
                    Log?.Trace($"{nameof(OnPowerBroadcastEvent)}: Stack Trace: {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Saves the cache and raises PluginStopped. The power event unregistration and the Stopped
        /// state follow even if that step throws, and inventory is notified only while the agent is
        /// shutting down.
        /// </summary>
        protected override void OnPluginStopping()
        {
            Log?.Trace($"{nameof(OnPluginStopping)}: Stopping plugin.");
            try
            {
                _crashDumpAnalysisDataUtility.SecureSavePluginCache();
                PluginStopped?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("Failure during plugin stop");
                Log.Error(ex.ToString());
            }

            Agent.UnregisterForEvent("{0C8444C4-22DF-4C24-86DE-0198B828DEEF}", OnPowerBroadcastEvent);

            SetManagerState(ManagerState.Stopped);
            if (Agent.State == AgentState.Shutdown)
            {
                NotifyInventory();
            }
        }

        /// <summary>
        /// The lock gives a state string consistent with the other fields. PluginEnabled and
        /// PoliciesEnforced are always reported as true.
        /// </summary>
        public override AgentPluginInfo GetAgentPluginInfo()
        {
            AgentPluginInfo agentPluginInfo = new AgentPluginInfo();

            lock (this._syncObject)
            {
                agentPluginInfo.PluginName = "Crash Dump Analysis Plugin";
                agentPluginInfo.PluginGuid = PluginLookup.CrashDumpAnalysis.Guid;
                agentPluginInfo.PluginVersion = _pluginFileVersion;
                agentPluginInfo.PluginDescription = PluginDescriptionCrashDumpAnalysis;
                agentPluginInfo.PluginApiVersion = PluginLookup.CrashDumpAnalysis.ApiVersion;
                agentPluginInfo.PluginState = GetManagerStateString(_managerState);
                agentPluginInfo.PluginEnabled = true;
                agentPluginInfo.PoliciesEnforced = true;
            }
            return agentPluginInfo;
        }

        /// <summary>
        /// Set the Crash Dump Analysis Manager State and notify the Agent
        /// </summary>
        /// <param name="state"></param>
        private void SetManagerState(ManagerState state)
        {
            lock (_syncObject)
            {
                // Setting the current state again does nothing: there is no log and no agent
                // notification.
                if (_managerState != state)
                {
                    switch (state)
                    {
                        case ManagerState.Active:
                            Log?.Info(logMsgManagerStateActive);
                            break;
                        case ManagerState.Starting:
                            Log?.Info(logMsgManagerStateStarting);
                            break;
                        case ManagerState.Stopped:
                            Log?.Info(logMsgManagerStateStopped);
                            break;
                        case ManagerState.NoAgentDataHandlerPlugin:
                            Log?.Info(logMsgNoAgentDataHandlerPlugin);
                            break;
                        case ManagerState.NoPolicy:
                            Log?.Info(logMsgManagerStateNoPolicy);
                            break;
                        case ManagerState.Disabled:
                            Log?.Info(logMsgManagerStateDisabled);
                            break;
                    }
                    _managerState = state;
                    Agent.NotifyPluginStateChanged();
                }
            }
        }


        /// <summary>
        /// Get the translated strings for Update Manager State
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private static string GetManagerStateString(ManagerState state)
        {
            switch (state)
            {
                case ManagerState.Active:
                    return ManagerStateActive;
                case ManagerState.Stopped:
                    return ManagerStateStopped;
                case ManagerState.Starting:
                    return ManagerStateStarting;
                case ManagerState.NoAgentDataHandlerPlugin:
                    return logMsgNoAgentDataHandlerPlugin;
                case ManagerState.NoPolicy:
                    return ManagerStateNoPolicy;
                case ManagerState.Disabled:
                    return ManagerStateDisabled;
                // Values not listed above map to ManagerStateUnknown.
                default:
                    return ManagerStateUnknown;
            }
        }
    }
}
