// Stand-in for the Ralnomex framework's Qt Quick window (Ralnomex.Qt.Quick); no renderer is rebuilt,
// so GrabWindow gives a blank image of the window's size.
using Ralnomex.Qt.Gui;

namespace Ralnomex.Qt.Quick
{
    public class QQuickWindow
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Qt.ScreenOrientations ContentOrientation { get; set; }
        public bool Visible { get; private set; }

        public void Show()
        {
            Visible = true;
        }

        public void Raise()
        {
            // no window manager here: a shown window is already on top
        }

        public QImage GrabWindow()
        {
            return new QImage(Width, Height);
        }
    }
}
