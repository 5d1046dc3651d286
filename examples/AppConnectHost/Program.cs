// The start: does the host framework's part and no more, then hands each standard-input line "X Y"
// to the root object as a mouse press. End of input ends it.
using System;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Ralnomex.AppConnect;
using Ralnomex.Hosting;
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Gui;
using Ralnomex.Qt.Qml;
using Ralnomex.Qt.Quick;

new QGuiApplication();
QGuiApplication.MainWindow = new QQuickWindow { Width = 1280, Height = 720 };
var root = new QObject(null) { ObjectName = "root" };
new QQmlApplicationEngine().RootObjects().Add(root);
QResource.RegisterResource("app", Encoding.UTF8.GetBytes("import QtQuick\nItem {}\n"), "/app");

var builder = args.Length > 0 ? new RalnomexAppBuilder().EnableAppConnect(int.Parse(args[0])) : new RalnomexAppBuilder().EnableAppConnect();
var provider = builder.Services.BuildServiceProvider();
foreach (var service in provider.GetServices<IRalnomexInitializeService>())
{
    service.Initialize(provider);
}

string line;
while ((line = Console.ReadLine()) != null)
{
    var position = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (position.Length == 2 && int.TryParse(position[0], out var x) && int.TryParse(position[1], out var y))
    {
        QCoreApplication.SendEvent(root, new QMouseEvent(x, y));
    }
}
