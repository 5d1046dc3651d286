/*
 * Hooks the application's root Qt object for the items tree. GetRoot first looks for the first
 * root object of a QQmlApplicationEngine and falls back to the QGuiApplication's RootObject. It
 * wraps the object in an ItemsTreeItem, which installs itself as that object's event filter. The
 * wrapper holds only a weak reference, and disposing it removes the filter if the object is still
 * alive.
 */
using Ralnomex.Internal;
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Gui;
using Ralnomex.Qt.Qml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralnomex.AppConnect
{
    internal class ItemsTree : QObject
    {
        public ItemsTree() : base(null)
        {
        }
    }

    [Override]
    internal class ItemsTreeItem : QObject
    {
        /// <summary>
        /// Logs each event that reaches the watched object, with coordinates for mouse events.
        /// Returning false lets the event continue to the object unchanged.
        /// </summary>
        public bool EventFilter(QObject obj, QEvent evt)
        {
            Console.WriteLine($"EventFilter: {obj} - {evt} - {evt?.Type}");
            if (evt is QMouseEvent mouseEvent)
            {
                Console.WriteLine($"mouseEvent: {mouseEvent.X}x{mouseEvent.Y}");
            }
            return false;
        }

        internal ItemsTreeItem(QObject obj) : base(null)
        {
            // Weak, so the wrapper does not keep the Qt object alive; the target may already be
            // gone when the wrapper is disposed.
            _obj = new WeakReference<QObject>(obj);

            obj.InstallEventFilter(this);
        }

        protected override void DisposeManaged()
        {
            if (_obj?.TryGetTarget(out var obj) == true)
            {
                obj.RemoveEventFilter(this);
            }
            _obj = null;

            base.DisposeManaged();
        }

        internal static ItemsTreeItem GetRoot()
        {
            if (GetRootQObject() is QObject obj)
            {
                return new ItemsTreeItem(obj);
            }
            return null;
        }

        private static QObject GetRootQObject()
        {
            QObject root = null;

            if (QQmlEngine.Instance is QQmlApplicationEngine qmlEngine)
            {
                // Only the first root object is watched when the engine has several.
                root = qmlEngine.RootObjects().FirstOrDefault();
            }

            if (root == null)
            {
                if (QCoreApplication.Instance is QGuiApplication guiApplication)
                {
                    root = guiApplication.RootObject;
                }
            }

            return root;
        }

        private List<ItemsTreeItem> _children = new List<ItemsTreeItem>();
        private WeakReference<QObject> _obj;
    }
}
