// Stand-in for the Ralnomex framework's Qt core (Ralnomex.Qt.Core); the host is not rebuilt.
// There is no event loop: Dispatch, DispatchAsync and ExecuteInMainThread run the action at once on the calling thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralnomex.Internal;

namespace Ralnomex.Qt.Core
{
    public enum DispatchPriority
    {
        LowPriority,
        NormalPriority,
        HighPriority
    }

    public class QObject : IDisposable
    {
        /// <summary>
        /// The parent is ignored and no object tree is kept. In Qt, the parent takes ownership and
        /// deletes its children along with itself.
        /// </summary>
        public QObject(QObject parent)
        {
        }

        public string ObjectName { get; set; }

        public void InstallEventFilter(QObject filter)
        {
            // Installing the same filter twice lists it twice here, whereas Qt keeps a single
            // entry for it.
            EventFilters.Add(filter);
        }

        public void RemoveEventFilter(QObject filter)
        {
            EventFilters.Remove(filter);
        }

        public void Dispose()
        {
            DisposeManaged();
        }

        protected virtual void DisposeManaged()
        {
        }

        internal readonly List<QObject> EventFilters = new List<QObject>();
    }

    public class QEvent
    {
        public QEvent(TypeEnum type)
        {
            Type = type;
        }

        public TypeEnum Type { get; }

        public enum TypeEnum
        {
            None,
            MouseButtonPress
        }
    }

    public class QCoreApplication
    {
        public QCoreApplication()
        {
            Instance = this;
        }

        public static QCoreApplication Instance { get; private set; }

        public static void Dispatch(Action action, DispatchPriority priority)
        {
            action();
        }

        public static Task DispatchAsync(Func<Task> action, DispatchPriority priority)
        {
            return action();
        }

        public static void ExecuteInMainThread(Action action, DispatchPriority priority)
        {
            action();
        }

        // Hands the event to each filter installed on obj, through the EventFilter of [Override] classes, until one returns true.
        public static bool SendEvent(QObject obj, QEvent evt)
        {
            // Filters run in installation order, and an event that no filter takes never reaches
            // obj itself. Qt runs the last-installed filter first and then delivers the event to
            // the object.
            foreach (var filter in obj.EventFilters.ToList())
            {
                var type = filter.GetType();
                if (type.IsDefined(typeof(OverrideAttribute), false)
                    && type.GetMethod("EventFilter", new[] { typeof(QObject), typeof(QEvent) })?.Invoke(filter, new object[] { obj, evt }) is true)
                {
                    return true;
                }
            }
            return false;
        }

        public void Reload()
        {
            Console.WriteLine("Reloaded: " + string.Join(", ", QResource.Resources.Values.Select(r => $"{r.Root} ({r.Data.Length} bytes)")));
        }
    }

    public static class QResource
    {
        public static bool RegisterResource(string name, byte[] data, string root)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            Resources[name] = (root, data);
            return true;
        }

        public static bool UnregisterResource(string name)
        {
            return Resources.TryRemove(name, out _);
        }

        internal static readonly ConcurrentDictionary<string, (string Root, byte[] Data)> Resources = new ConcurrentDictionary<string, (string Root, byte[] Data)>();
    }

    public class QUrl
    {
        public QUrl(string url, ParsingMode mode)
        {
            _url = url;
        }

        // The path of a qrc: url, e.g. /uitest_bundle/test_main.qml.
        internal string Path => "/" + _url.Substring(_url.IndexOf(':') + 1).TrimStart('/');

        public override string ToString()
        {
            return _url;
        }

        public enum ParsingMode
        {
            TolerantMode,
            StrictMode
        }

        private readonly string _url;
    }

    // Stand-in for the framework's .crcc resource protection: it decodes nothing and hands the bytes back as they came.
    public class Cryptography : IDisposable
    {
        public Cryptography(string keyName)
        {
        }

        public byte[] Decrypt(byte[] data)
        {
            return data;
        }

        public void Dispose()
        {
        }
    }
}
