// Stand-in for the Ralnomex framework's Qt GUI part (Ralnomex.Qt.Gui); the host is not rebuilt.
// QImage is backed by SkiaSharp, so an image is real pixels and SaveToData encodes them for real.
using System;
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Quick;
using SkiaSharp;

namespace Ralnomex.Qt.Gui
{
    public class QGuiApplication : QCoreApplication
    {
        public static QQuickWindow MainWindow { get; set; }

        public QObject RootObject { get; set; }
    }

    public class QMouseEvent : QEvent
    {
        public QMouseEvent(int x, int y) : base(TypeEnum.MouseButtonPress)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }

    public class QImage
    {
        public QImage(int width, int height)
            : this(new SKBitmap(Math.Max(width, 0), Math.Max(height, 0)))
        {
        }

        private QImage(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public bool IsNull => _bitmap.Width == 0 || _bitmap.Height == 0;

        // Turns the image by a multiple of 90 degrees; a quarter turn swaps width and height.
        public QImage Rotated(double angle, Qt.TransformationMode mode)
        {
            var quarter = Math.Abs(angle) % 180 == 90;
            var rotated = new SKBitmap(quarter ? _bitmap.Height : _bitmap.Width, quarter ? _bitmap.Width : _bitmap.Height);
            using (var canvas = new SKCanvas(rotated))
            {
                canvas.Translate(rotated.Width / 2f, rotated.Height / 2f);
                canvas.RotateDegrees((float)angle);
                canvas.Translate(-_bitmap.Width / 2f, -_bitmap.Height / 2f);
                canvas.DrawBitmap(_bitmap, 0, 0);
            }
            return new QImage(rotated);
        }

        public byte[] SaveToData(string format)
        {
            using (var data = _bitmap.Encode(Enum.Parse<SKEncodedImageFormat>(format, true), 100))
            {
                return data?.ToArray();
            }
        }

        private readonly SKBitmap _bitmap;
    }
}
