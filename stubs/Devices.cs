// Stand-in for the Ralnomex framework's device emulation (Ralnomex.Devices); no device is rebuilt.
// Device reads the current profile when one is set, else this stand-in's own desktop screen.
// DeviceConfiguration and Theme are shared by every instance, as the host's are.
using Ralnomex.Qt.Core;

namespace Ralnomex.Devices
{
    public class Device
    {
        private static DeviceProfile Profile => new DeviceConfiguration().Profile;

        public float ScreenDpi => Profile?.Dpi ?? 96;
        public float ScreenWidth => Profile?.Width ?? 1920;
        public float ScreenHeight => Profile?.Height ?? 1080;
        public IdiomEnum Idiom => Profile?.Idiom ?? IdiomEnum.Desktop;
        public OrientationEnum Orientation => Profile?.Orientation ?? OrientationEnum.Primary;
        public DeviceInsets Insets => Profile?.Insets ?? new DeviceInsets();

        public enum PlatformEnum
        {
            Aurora,
            Windows,
            MacOS,
            iOS,
            Android
        }

        public enum IdiomEnum
        {
            Phone,
            Tablet,
            Desktop
        }

        public enum OrientationEnum
        {
            Primary,
            Portrait,
            UpsideDown,
            LandscapeLeft,
            LandscapeRight
        }
    }

    public class DeviceInsets
    {
        public float Top { get; private set; }
        public float Bottom { get; private set; }
        public float Left { get; private set; }
        public float Right { get; private set; }
        public float Keyboard { get; private set; }

        public void SetInsets(float top, float bottom, float left, float right, float keyboard)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
            Keyboard = keyboard;
        }
    }

    public class DeviceProfile : QObject
    {
        public DeviceProfile(QObject parent) : base(parent)
        {
        }

        public string Name { get; set; }
        public Device.IdiomEnum Idiom { get; set; }
        public Device.PlatformEnum Platform { get; set; }
        public Device.OrientationEnum Orientation { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Dpi { get; set; }
        public float StatusBar { get; set; }
        public float Keyboard { get; set; }
        public float LayoutWidth { get; set; }
        public float LayoutHeight { get; set; }
        public float Zoom { get; set; }
        public DeviceInsets Insets { get; } = new DeviceInsets();
    }

    public class DeviceConfiguration
    {
        private static float _zoom = 1f;
        private static bool _touchZones;
        private static DeviceProfile _profile;

        public float Zoom { get => _zoom; set => _zoom = value; }
        public bool TouchZones { get => _touchZones; set => _touchZones = value; }
        public DeviceProfile Profile { get => _profile; set => _profile = value; }
    }

    public class Theme
    {
        private static int _appearance;

        public int Appearance { get => _appearance; set => _appearance = value; }
    }
}
