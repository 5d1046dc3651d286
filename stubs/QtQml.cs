// Stand-in for the Ralnomex framework's QML engine (Ralnomex.Qt.Qml); no QML is run.
// A component's url resolves against the registered resource roots; Create gives a QObject named after the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralnomex.Qt.Core;

namespace Ralnomex.Qt.Qml
{
    public class QQmlEngine
    {
        public QQmlEngine()
        {
            Instance ??= this;
        }

        // The first engine made: the app's.
        public static QQmlEngine Instance { get; private set; }

        public void AddImportPath(string path)
        {
            // no QML imports are resolved here
        }
    }

    public class QQmlApplicationEngine : QQmlEngine
    {
        public List<QObject> RootObjects()
        {
            return _rootObjects;
        }

        private readonly List<QObject> _rootObjects = new List<QObject>();
    }

    public class QQmlComponent : IDisposable
    {
        public QQmlComponent(QQmlEngine engine, QUrl url)
        {
            _url = url;
        }

        public bool IsError => !QResource.Resources.Values.Any(r => _url.Path.StartsWith(r.Root + "/"));

        public List<string> Errors()
        {
            return IsError ? new List<string> { $"{_url}: No such file or directory" } : new List<string>();
        }

        public QObject Create()
        {
            return IsError ? null : new QObject(null) { ObjectName = Path.GetFileNameWithoutExtension(_url.Path) };
        }

        public void Dispose()
        {
        }

        private readonly QUrl _url;
    }
}
