// Stand-ins for the plugins this plugin talks to, which are not rebuilt here: the data handler that
// uploads to the server and the inventory plugin that reports to the inventory server. Each records
// and prints what it is handed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Jalrifen.Agent.Interfaces;
using Torritix.Jalrifen.Agent.Interfaces.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.DataModels;
using Torritix.Jalrifen.Agent.Plugin.Common.Interfaces;

namespace Stubs
{
    /// <summary>
    /// Records what a stand-in is handed, after running WhileRecording on it when one is set, and
    /// lets a caller wait, bounded, until the record holds what it waits for.
    /// </summary>
    public abstract class Recorder<T>
    {
        private readonly List<T> _items = new List<T>();

        public Action<T> WhileRecording { get; set; }

        public IReadOnlyList<T> Items
        {
            get
            {
                lock (_items)
                {
                    return _items.ToList();
                }
            }
        }

        public bool WaitFor(Func<IReadOnlyList<T>, bool> condition, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            lock (_items)
            {
                while (!condition(_items))
                {
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_items, left))
                    {
                        return condition(_items);
                    }
                }
                return true;
            }
        }

        protected void Record(T item)
        {
            WhileRecording?.Invoke(item);
            lock (_items)
            {
                _items.Add(item);
                Monitor.PulseAll(_items);
            }
        }
    }

    /// <summary>
    /// Stand-in data handler: records the data it is handed, and throws while Fail is set.
    /// </summary>
    [Plugin(Guid, "Stand-in Data Handler Plugin")]
    public sealed class StandInDataHandler : Recorder<string>, IAgentDataHandler
    {
        public const string Guid = "{D766AAC8-8BFD-4696-9CBD-5FB5B8354C88}";

        public bool Fail { get; set; }

        public void HandleData(string data, AgentDataType dataType)
        {
            bool fail = Fail;
            Console.WriteLine($"[DataHandler] {dataType}: {data}");
            Record(data);
            if (fail)
            {
                throw new InvalidOperationException("The stand-in data handler is set to fail");
            }
        }
    }

    /// <summary>
    /// Stand-in inventory plugin: records the notifications it is handed.
    /// </summary>
    [Plugin("{6D5932FF-4BB6-47E7-B486-D233E7991ABC}", "Stand-in Inventory Plugin")]
    public sealed class StandInInventoryPlugin : Recorder<InventoryNotification>, IInventoryPlugin
    {
        public void ReceiveNotification(string pluginGuid, InventoryNotification notification)
        {
            Console.WriteLine($"[Inventory] {notification.type} from {pluginGuid}: {JsonConvert.SerializeObject(notification.NotificationPayload)}");
            Record(notification);
        }
    }
}
