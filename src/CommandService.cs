/*
 * Handles "command" messages, and only the "device-info" text is acted on. It prints the current
 * device's DPI, screen size, idiom, orientation and insets to the console without sending any
 * reply. Other texts are ignored.
 */
using Ralnomex.Devices;
using System;
using System.Net;

namespace Ralnomex.AppConnect
{
    public class CommandService : Service
    {
        public override string Id => "command";

        public override void ReceivedMessage(IServer server, IPEndPoint sender, Message message)
        {
            if (message.Text == "device-info")
            {
                DeviceInfo();
            }
        }

        private void DeviceInfo()
        {
            var device = new Device();

            Console.WriteLine($"DPI: {device.ScreenDpi}");
            Console.WriteLine($"Screen size: {device.ScreenWidth}x{device.ScreenHeight}");
            Console.WriteLine($"Idiom: {device.Idiom}");
            Console.WriteLine($"Orientation: {device.Orientation}");
            var insets = device.Insets;
            Console.WriteLine($"Insets: Top: {insets.Top}, Bottom: {insets.Bottom}, Left: {insets.Left}, Right: {insets.Right}");
        }
    }
}
