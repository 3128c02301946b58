using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace I4Framework.Utilities
{
    public static class CursorHelper
    {
        /// <summary>A cursor drawn from the element, with its hot spot at (xHotSpot, yHotSpot), rendered at the given DPI.</summary>
        public static Cursor CreateCursor(UIElement element, int xHotSpot, int yHotSpot, double dpiX, double dpiY)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            int width = (int)System.Math.Ceiling(element.RenderSize.Width * dpiX / 96);
            int height = (int)System.Math.Ceiling(element.RenderSize.Height * dpiY / 96);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(element);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream png = new MemoryStream())
            {
                encoder.Save(png);
                byte[] image = png.ToArray();
                // A .cur file: header, one directory entry with the hot spot, then the PNG image.
                MemoryStream cursor = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(cursor);
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                writer.Write((byte)(width >= 256 ? 0 : width));
                writer.Write((byte)(height >= 256 ? 0 : height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)xHotSpot);
                writer.Write((short)yHotSpot);
                writer.Write(image.Length);
                writer.Write(22);
                writer.Write(image);
                writer.Flush();
                cursor.Position = 0;
                return new Cursor(cursor);
            }
        }
    }
}
