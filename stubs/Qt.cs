// Stand-in for the Ralnomex framework's Qt enums (Ralnomex.Qt.Qt): the values AppConnect reads.
namespace Ralnomex.Qt
{
    public static class Qt
    {
        public enum ScreenOrientations
        {
            PrimaryOrientation,
            PortraitOrientation,
            LandscapeOrientation,
            InvertedPortraitOrientation,
            InvertedLandscapeOrientation
        }

        public enum TransformationMode
        {
            FastTransformation,
            SmoothTransformation
        }
    }
}
