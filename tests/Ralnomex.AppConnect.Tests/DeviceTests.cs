/*
 * Checks the device-profiles and command services end to end: each test sends framed messages
 * through a Client and then reads either a reply or the host's console output. Profile, zoom,
 * touch zones and appearance are static in DeviceConfiguration and Theme, and the window and
 * MainWindow belong to Host, so every test sees what earlier tests left behind. Tests that change
 * shared state restore it in finally.
 */
using System;
using System.Buffers.Binary;
using Ralnomex.Devices;
using Ralnomex.Qt.Gui;
using Xunit;

namespace Ralnomex.AppConnect.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DeviceInfoPrintsTheScreenWithoutAProfile()
        {
            using var client = new Client();
            var mark = Host.Mark();
            // Profile is static, so clearing it here removes any profile an earlier test set, and
            // device-info falls back to the stub Device defaults: 96 DPI and 1920x1080.
            new DeviceConfiguration().Profile = null;

            client.Send("command", "device-info");

            Host.WaitFor("DPI: 96\nScreen size: 1920x1080\nIdiom: Desktop\nOrientation: Primary\nInsets: Top: 0, Bottom: 0, Left: 0, Right: 0", mark);
        }

        [Fact]
        public void SetProfileSetsTheDeviceAndNoDataClearsIt()
        {
            using var client = new Client();
            var mark = Host.Mark();

            // The profile travels as JSON in the message data, with the enums given by name;
            // fields it leaves out, such as Left and Right, are expected to print as 0.
            client.Send("device-profiles", "setProfile",
                "{\"Width\":1080,\"Height\":2340,\"Dpi\":420,\"Idiom\":\"Phone\",\"Orientation\":\"Portrait\",\"Top\":80,\"Bottom\":40}");
            client.Send("command", "device-info");
            // Each WaitFor returns the position just past its match, so the second check only
            // passes if its text comes after the DPI line.
            mark = Host.WaitFor("DPI: 420\n", mark);
            mark = Host.WaitFor("Screen size: 1080x2340\nIdiom: Phone\nOrientation: Portrait\nInsets: Top: 80, Bottom: 40, Left: 0, Right: 0", mark);

            // A setProfile with no data is expected to clear the profile, so the next device-info
            // shows the default DPI of 96 again.
            client.Send("device-profiles", "setProfile");
            client.Send("command", "device-info");
            Host.WaitFor("DPI: 96\n", mark);
        }

        [Fact]
        public void ZoomTouchZonesAndAppearanceAreKeptAndTheWindowShown()
        {
            using var client = new Client();
            var mark = Host.Mark();

            client.Send("device-profiles", "setZoom", "1.5");
            client.Send("device-profiles", "setTouchZones", "true");
            client.Send("device-profiles", "setAppearance", "1");
            // done has no handler and is logged as not implemented. Waiting for that line means
            // the three settings before it have been handled, so the asserts below do not read the
            // statics too early.
            client.Send("device-profiles", "done");
            Host.WaitFor("Not implemented command done", mark);

            var configuration = new DeviceConfiguration();
            // Fresh instances are enough to read the values because every one of these properties
            // reads a static field.
            Assert.Equal((1.5f, true, 1), (configuration.Zoom, configuration.TouchZones, new Theme().Appearance));
            Assert.True(Host.Window.Visible);
        }

        [Theory]
        [InlineData(Qt.Qt.ScreenOrientations.PrimaryOrientation, 300, 200)]
        [InlineData(Qt.Qt.ScreenOrientations.LandscapeOrientation, 200, 300)]
        public void ScreenshotIsAPngOfTheWindowTurnedByItsOrientation(Qt.Qt.ScreenOrientations orientation, int width, int height)
        {
            using var client = new Client();
            // The window is 300x200. Under LandscapeOrientation the screenshot is expected to be
            // 200x300, which is the image turned a quarter with width and height swapped.
            Host.Window.ContentOrientation = orientation;

            try
            {
                var request = client.Send("device-profiles", "screenshot");
                var response = client.Receive();

                Assert.Equal((request.Id, "screenshot"), (response.RequestId, response.Text));
                // The first four bytes of a PNG are 0x89 followed by "PNG". Latin1 maps each byte
                // to the char of the same code, so 0x89 becomes \x89.
                Assert.Equal("\x89PNG", System.Text.Encoding.Latin1.GetString(response.Data, 0, 4));
                // After the 8-byte signature come the IHDR chunk's 4-byte length and 4-byte type,
                // so width sits at offset 16 and height at 20, both big-endian.
                Assert.Equal((width, height), (BinaryPrimitives.ReadInt32BigEndian(response.Data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(response.Data.AsSpan(20))));
            }
            finally
            {
                // Puts the orientation back so later screenshots are not turned.
                Host.Window.ContentOrientation = Qt.Qt.ScreenOrientations.PrimaryOrientation;
            }
        }

        [Fact]
        public void ScreenshotWithoutAWindowIsRefused()
        {
            using var client = new Client();
            var mark = Host.Mark();
            // With no main window there is nothing to grab, and the host is expected to log a
            // refusal instead of replying.
            QGuiApplication.MainWindow = null;

            try
            {
                client.Send("device-profiles", "screenshot");
                Host.WaitFor("It is impossible to get a screenshot", mark);
            }
            finally
            {
                QGuiApplication.MainWindow = Host.Window;
            }
        }
    }
}
