// Working replacement of the WriteableBitmapEx extensions that the app calls: bilinear resize, and
// JPEG encoding through StbImageWriteSharp.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { Bilinear }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            byte[] source = bmp.PixelBuffer.ToArray(), target = new byte[width * height * 4];
            int sw = bmp.PixelWidth, sh = bmp.PixelHeight;
            for (int y = 0; y < height; y++)
            {
                double fy = Math.Clamp((y + 0.5) * sh / height - 0.5, 0, sh - 1);
                int y0 = (int)fy, y1 = Math.Min(y0 + 1, sh - 1);
                for (int x = 0; x < width; x++)
                {
                    double fx = Math.Clamp((x + 0.5) * sw / width - 0.5, 0, sw - 1);
                    int x0 = (int)fx, x1 = Math.Min(x0 + 1, sw - 1);
                    for (int c = 0; c < 4; c++)
                    {
                        double top = source[(y0 * sw + x0) * 4 + c] * (1 - fx + x0) + source[(y0 * sw + x1) * 4 + c] * (fx - x0);
                        double bottom = source[(y1 * sw + x0) * 4 + c] * (1 - fx + x0) + source[(y1 * sw + x1) * 4 + c] * (fx - x0);
                        target[(y * width + x) * 4 + c] = (byte)Math.Round(top * (1 - fy + y0) + bottom * (fy - y0));
                    }
                }
            }
            var result = new WriteableBitmap(width, height);
            using (var pixels = result.PixelBuffer.AsStream()) pixels.Write(target, 0, target.Length);
            return result;
        }

        public static Task ToStreamAsJpeg(this WriteableBitmap bmp, IRandomAccessStream destinationStream)
        {
            var rgba = bmp.PixelBuffer.ToArray();
            for (int i = 0; i + 3 < rgba.Length; i += 4) (rgba[i], rgba[i + 2]) = (rgba[i + 2], rgba[i]);
            var stream = destinationStream.AsStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(rgba, bmp.PixelWidth, bmp.PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 90);
            stream.Flush();
            return Task.CompletedTask;
        }
    }
}
