// Stand-in for the maker's plugin cache utility, which can't be had here: keeps a plugin's data as
// plain JSON in the agent's cache folder, where the real one encrypts it.
using System;
using System.IO;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Jalrifen.Agent.Plugin.Common.Utilities
{
    /// <summary>
    /// Plugin data that records the last policy iteration applied.
    /// </summary>
    public interface IPolicyReceiverPluginData
    {
        long PolicyIteration { get; set; }
    }

    /// <summary>
    /// Holds one T under a lock, loaded from &lt;cache folder&gt;/&lt;PluginCacheIdentifier&gt;.json when
    /// that file is there.
    /// </summary>
    public abstract class BasePluginDataUtility<T> where T : class, IPolicyReceiverPluginData, new()
    {
        private readonly object _lock = new object();
        private readonly IAgent _agent;
        private readonly ILog _log;
        private T _data;

        protected BasePluginDataUtility(IAgent agent, ILog log)
        {
            _agent = agent;
            _log = log;
        }

        protected abstract string PluginCacheIdentifier { get; }

        private string CacheFile => Path.Combine(_agent.PluginCacheFolder, PluginCacheIdentifier + ".json");

        // Read under _lock only; the file is loaded on first use.
        private T Data => _data ??= File.Exists(CacheFile) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(CacheFile)) : new T();

        public void UpdatePluginData(Action<T> update)
        {
            lock (_lock)
            {
                update(Data);
            }
        }

        public TResult ReadPluginData<TResult>(Func<T, TResult> read)
        {
            lock (_lock)
            {
                return read(Data);
            }
        }

        public void SecureSavePluginCache()
        {
            lock (_lock)
            {
                File.WriteAllText(CacheFile, JsonConvert.SerializeObject(Data));
            }
            _log?.Debug($"Saved plugin cache {CacheFile}");
        }
    }
}
