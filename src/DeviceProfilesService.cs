/*
 * Lets a connected client change the emulated device at run time (zoom, touch zones, appearance or
 * a whole device profile) and fetch a PNG screenshot of the main window. Each command's payload is
 * read from Data as UTF-8 JSON through GetData. Work on Qt objects is dispatched to the Qt main
 * thread at high priority. After a settings change the main window is shown and raised.
 * Screenshots are taken on a background task that sends each attempt to the main thread and
 * replies to the sender only once a PNG was produced.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Ralnomex.Devices;
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Gui;
using Ralnomex.Qt.Quick;

namespace Ralnomex.AppConnect
{
    /// <summary>
    /// Wire form of a device profile, deserialized from the "setProfile" payload. SetProfile copies
    /// it field by field into a DeviceProfile.
    /// </summary>
    public class DeviceProfileInfo
    {
        public string Name { get; set; } = "";
        public IdiomEnum Idiom { get; set; }
        public string Platform { get; set; } = "";
        public OrientationEnum Orientation { get; set; }
        /// <summary>
        /// A payload that omits Zoom therefore yields 1, not 0.
        /// </summary>
        public float Zoom { get; set; } = 1f;
        public float Width { get; set; }
        public float Height { get; set; }
        public float Dpi { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
        public float StatusBar { get; set; }
        public float Keyboard { get; set; }
        public float LayoutWidth { get; set; }
        public float LayoutHeight { get; set; }

        /// <summary>
        /// Converted to Device.IdiomEnum by numeric cast, so these members must keep the same order
        /// as that enum. For example, Tablet travels as 1 and becomes whatever Device.IdiomEnum
        /// holds at 1.
        /// </summary>
        public enum IdiomEnum
        {
            Phone,
            Tablet,
            Desktop,
        }

        /// <summary>
        /// Also cast by value, here to Device.OrientationEnum. Reordering or inserting members
        /// shifts every orientation a client sends.
        /// </summary>
        public enum OrientationEnum
        {
            Primary,
            Portrait,
            UpsideDown,
            LandscapeLeft,
            LandscapeRight
        }
    }

    public class DeviceProfilesService : Service
    {
        public override string Id => "device-profiles";

        public override void ReceivedMessage(IServer server, IPEndPoint sender, Message message)
        {
            var text = message.Text;

            // A new instance is created for each message, and the zoom and touch-zone cases assign
            // to it directly.
            var deviceConfiguration = new DeviceConfiguration();

            // Exceptions thrown while reading the payload or setting values here are logged with
            // the command text and swallowed.
            try
            {
                switch (text)
                {
                    case "setZoom":
                        // A missing or unparsable payload gives default(float), so Zoom is set to
                        // 0.
                        deviceConfiguration.Zoom = message.GetData<float>();
                        ActivateApplication();
                        break;
                    case "setTouchZones":
                        deviceConfiguration.TouchZones = message.GetData<bool>();
                        ActivateApplication();
                        break;
                    case "setAppearance":
                        // The int from the payload is assigned through a fresh Theme instance.
                        var theme = new Theme();
                        theme.Appearance = message.GetData<int>();
                        ActivateApplication();
                        break;
                    case "screenshot":
                        // Replies asynchronously. There is no activation call here because
                        // GrabWindow shows and raises the window before each attempt.
                        TakeScreenshot(server, sender, message);
                        break;
                    case "setProfile":
                        // A missing or invalid payload deserializes to null, and SetProfile then
                        // clears the current profile.
                        SetProfile(message.GetData<DeviceProfileInfo>());
                        ActivateApplication();
                        break;
                    default:
                        Console.WriteLine("Not implemented command " + text);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error {text}: {e.Message}");
            }
        }

        /// <summary>
        /// Shows and raises the main window on the Qt main thread after a setting changes. It does
        /// nothing while there is no main window.
        /// </summary>
        private void ActivateApplication()
        {
            QCoreApplication.Dispatch(() =>
            {
                var window = QGuiApplication.MainWindow;
                if (window != null)
                {
                    window.Show();
                    window.Raise();
                }    
            }, DispatchPriority.HighPriority);
        }

        /// <summary>
        /// Runs on the main thread. A null profile clears any active profile; otherwise it builds a
        /// DeviceProfile from the wire fields and installs it.
        /// </summary>
        private void SetProfile(DeviceProfileInfo profile)
        {
            QCoreApplication.Dispatch(() =>
            {
                var deviceConfiguration = new DeviceConfiguration();
                if (profile == null)
                {
                    // Assigns only when a profile is present, so a repeated clear does not set the
                    // property again.
                    if (deviceConfiguration.Profile != null)
                    {
                        deviceConfiguration.Profile = null;
                    }
                }
                else
                {
                    var deviceProfile = new DeviceProfile(null)
                    {
                        Name = profile.Name,
                        Idiom = (Device.IdiomEnum)profile.Idiom,
                        Platform = GetPlatform(profile.Platform),
                        Orientation = (Device.OrientationEnum)profile.Orientation,
                        Width = profile.Width,
                        Height = profile.Height,
                        Dpi = profile.Dpi,
                        StatusBar = profile.StatusBar,
                        Keyboard = profile.Keyboard,
                        LayoutWidth = profile.LayoutWidth,
                        LayoutHeight = profile.LayoutHeight,
                        Zoom = profile.Zoom,
                    };

                    // Insets are set after construction, with the keyboard height passed along
                    // with the four edges.
                    deviceProfile.Insets.SetInsets(profile.Top, profile.Bottom,
                                                   profile.Left, profile.Right,
                                                   profile.Keyboard);

                    deviceConfiguration.Profile = deviceProfile;
                }
            }, DispatchPriority.HighPriority);
        }

        /// <summary>
        /// Matching ignores case, so "iOS", "IOS" and "ios" all map to iOS. Any other string,
        /// including the default empty one, yields the enum's default value.
        /// </summary>
        private Device.PlatformEnum GetPlatform(string platform)
        {
            switch (platform.ToLower())
            {
                case "aurora":
                    return Device.PlatformEnum.Aurora;
                case "windows":
                    return Device.PlatformEnum.Windows;
                case "macos":
                    return Device.PlatformEnum.MacOS;
                case "ios":
                    return Device.PlatformEnum.iOS;
                case "android":
                    return Device.PlatformEnum.Android;
                default:
                    return default(Device.PlatformEnum);
            }
        }

        private void ScreenshotImpossible()
        {
            Console.WriteLine("It is impossible to get a screenshot");
        }

        /// <summary>
        /// The window is checked on the calling thread only to fail early. The capture itself
        /// happens in GrabWindow.
        /// </summary>
        private void TakeScreenshot(IServer server, IPEndPoint sender, Message message)
        {
            var window = QGuiApplication.MainWindow;
            if (window == null)
            {
                ScreenshotImpossible();
                return;
            }

            GrabWindow(server, sender, message, window);
        }

        private void GrabWindow(IServer server, IPEndPoint sender, Message message, QQuickWindow window)
        {
            // Wrapped as an async task so it can be awaited through DispatchAsync.
            async Task Activate()
            {
                window.Show();
                window.Raise();

                await Task.CompletedTask;
            }

            // Runs on the thread pool so the receive handler returns at once while up to three
            // attempts wait on the main thread.
            Task.Run(async () =>
            {
                bool sent = false;
                // Stops after the first successful send. If all three grabs give a null image or
                // no PNG data, a single "impossible" line is logged.
                for (int i = 0; !sent && i < 3; i++)
                {
                    // Activation is awaited as its own dispatch, so the window has been shown and
                    // raised before the grab is queued.
                    await QCoreApplication.DispatchAsync(async () =>
                    {
                        await Activate();
                    }, DispatchPriority.HighPriority);

                    await QCoreApplication.DispatchAsync(async () =>
                    {
                        var image = window.GrabWindow();
                        if (image != null && !image.IsNull)
                        {
                            var orientation = window.ContentOrientation;
                            // Images taken in a non-primary content orientation are rotated before
                            // encoding: LandscapeOrientation by -90, InvertedLandscapeOrientation
                            // by 90 and InvertedPortraitOrientation by 180. Any other orientation
                            // is sent as captured.
                            if (orientation != Qt.Qt.ScreenOrientations.PrimaryOrientation)
                            {
                                switch (orientation)
                                {
                                    case Qt.Qt.ScreenOrientations.LandscapeOrientation:
                                        image = image.Rotated(-90, Qt.Qt.TransformationMode.FastTransformation);
                                        break;
                                    case Qt.Qt.ScreenOrientations.InvertedLandscapeOrientation:
                                        image = image.Rotated(90, Qt.Qt.TransformationMode.FastTransformation);
                                        break;
                                    case Qt.Qt.ScreenOrientations.InvertedPortraitOrientation:
                                        image = image.Rotated(180, Qt.Qt.TransformationMode.FastTransformation);
                                        break;
                                }
                            }

                            var data = image.SaveToData("PNG");
                            if (data != null)
                            {
                                // The reply has the text "screenshot" and the PNG bytes, and its
                                // RequestId is the request's Id, so the client can match it to the
                                // request.
                                var response = message.CreateResponse("screenshot", data);
                                server.SendMessage(response, sender);
                                sent = true;
                            }
                        }

                        await Task.CompletedTask;
                    }, DispatchPriority.HighPriority);
                }

                if (!sent)
                {
                    ScreenshotImpossible();
                }
            });
        }
    }
}
