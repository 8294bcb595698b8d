/*
 * Loads bitmaps embedded as manifest resources of this assembly and produces recoloured copies of
 * bitmaps. GetBitmap matches resources by the end of their names. ToGrayScale walks locked 24-bit
 * pixel rows through raw pointers. DarkenBitmap supplies the image ImgButton draws while pressed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Toolbox
{
    public static partial class ImgUtilities
    {
        public static Bitmap GetBitmap(string filename)
        {
            // An empty name would match every resource and ".bmp" every bitmap resource, so both
            // return null instead.
            if (filename == "" || filename == ".bmp")
            {
                return null;
            }

            // Get the current assembly
            var curAssembly = Assembly.GetExecutingAssembly();

            // Resources are named using a fully qualified name
            string[] resourceNames = curAssembly.GetManifestResourceNames();
            // Names are sorted so that when several end with the same text, the first in sorted
            // order is returned; the test is a suffix match, so "Wait.bmp" also matches a resource
            // ending in "imgWait.bmp".
            Array.Sort(resourceNames);
            // Load the embedded image at runtime (resource stream)
            foreach (string x in resourceNames)
            {
                if (x.EndsWith(filename))
                {
                    Stream imgStream = curAssembly.GetManifestResourceStream(x);
                    if (imgStream != null)
                    {
                        var imgRemote = new Bitmap(imgStream);
                        return imgRemote;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The field order blue, green, red matches the byte order of a pixel in 24bpp locked
        /// bitmap data.
        /// </summary>
        public struct PixelData
        {
            public byte blue;
            public byte green;
            public byte red;
        }

        public static unsafe Bitmap ToGrayScale(Bitmap img, int desiredGrayDepth)
        {
            // The pixel at column 1, row 12 is the reference brightness, so the image must be at
            // least 2 pixels wide and 13 high.
            var colorCorrection = img.GetPixel(1, 12);
            var correctionFactor = (int)(colorCorrection.R * .299 + colorCorrection.G * .587 + colorCorrection.B * .114);
            var result = new Bitmap(img.Width, img.Height);

            var srcData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly,
                  PixelFormat.Format24bppRgb);
            var destData = result.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly,
                   PixelFormat.Format24bppRgb);

            // This is bytes per pixel, not the row stride; rows are found with each bitmap's own
            // Stride, which may include padding.
            var stride = 3;

            for (int y = 0; y < img.Height; y++)
            {
                var pSrcStart = (byte*)srcData.Scan0 + y * srcData.Stride;
                var pDestStart = (byte*)destData.Scan0 + y * destData.Stride;

                for (int x = 0; x < img.Width; x++)
                {
                    //if image is white the stay white
                    if (*(pSrcStart + x * stride) >= 245 && *(pSrcStart + (x * stride + 1)) >= 245 && *(pSrcStart + (x * stride + 2)) >= 245)
                    {
                        *(pDestStart + x * stride) = *(pSrcStart + x * stride);
                        *(pDestStart + (x * stride + 1)) = *(pSrcStart + (x * stride + 1));
                        *(pDestStart + (x * stride + 2)) = *(pSrcStart + (x * stride + 2));
                        continue;
                    }

                    // Bytes are in blue, green, red order, so blue is weighted 0.11 and red 0.3.
                    // Example: B 50, G 100, R 200 with desiredGrayDepth 128 and correctionFactor
                    // 128 gives 124.5, and the cast truncates it to 124.
                    var colorIndex = (int)((*(pSrcStart + x * stride) * 0.11
                            + *(pSrcStart + x * stride + 1) * 0.59
                            + *(pSrcStart + x * stride + 2) * .3) * desiredGrayDepth / correctionFactor);

                    if (colorIndex < 0)
                    {
                        colorIndex = 0;
                    }
                    if (colorIndex > 255)
                    {
                        colorIndex = 255;
                    }

                    *(pDestStart + x * stride) = (byte)colorIndex;
                    *(pDestStart + (x * stride + 1)) = (byte)colorIndex;
                    *(pDestStart + (x * stride + 2)) = (byte)colorIndex;
                }
            }

            result.UnlockBits(destData);
            img.UnlockBits(srcData);
            return result;
        }

        public static Bitmap DarkenBitmap(Bitmap img)
        {
            return ModifyColors(img, 1.0, .7, .6, false);
        }

        /// <summary>
        /// Returns a copy of img whose red, green and blue values are changed by the given deltas:
        /// scaled by them when blending, else moved by ComputeNonBlendChange.
        /// </summary>
        public static Bitmap ModifyColors(Bitmap img, double redDelta, double greenDelta, double blueDelta, bool blend)
        {
            var result = new Bitmap(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    var c = img.GetPixel(x, y);
                    int r, g, b;
                    if (blend)
                    {
                        r = (int)(c.R * redDelta);
                        g = (int)(c.G * greenDelta);
                        b = (int)(c.B * blueDelta);
                    }
                    else
                    {
                        r = ComputeNonBlendChange(c.R, redDelta);
                        g = ComputeNonBlendChange(c.G, greenDelta);
                        b = ComputeNonBlendChange(c.B, blueDelta);
                    }
                    result.SetPixel(x, y, Color.FromArgb(c.A, Math.Min(255, Math.Max(0, r)), Math.Min(255, Math.Max(0, g)), Math.Min(255, Math.Max(0, b))));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns colourVal minus (255 - colourVal) times (1 - delta). For 200 and 0.5, maxChange
        /// is 55 and actualChange is 27.5, and 172.5 truncates to 172; a delta of 1 leaves the
        /// value unchanged.
        /// </summary>
        private static int ComputeNonBlendChange(double colourVal, double delta)
        {
            var maxChange = 255.0 - colourVal;
            // What is the actual change to our value
            var actualChange = maxChange * delta;
            // Return the new colour value
            return (int)(colourVal + (actualChange - maxChange));
        }

    }
}
