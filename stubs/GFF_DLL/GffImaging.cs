// Stand-in for the native GFF graphics engine (GFF_DLL), written from the setup strings and calls of its managed wrapper.
namespace Gff
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pixel work of the engine on 24 bit RGB bitmaps.
    /// </summary>
    internal static class GffImaging
    {
        /// <summary>Magic of the engine's dithered (PGF) files: width, height, x/y dpi, then 1 bit a pixel, 1 = ink.</summary>
        private const string PgfMagic = "PGF1";

        public static Bitmap ToRgb(Image image)
        {
            var result = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            result.SetResolution(image.HorizontalResolution > 0 ? image.HorizontalResolution : 96, image.VerticalResolution > 0 ? image.VerticalResolution : 96);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.White);
                g.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            return result;
        }

        /// <summary>Reads the RGB bytes of a 24 bit bitmap (B, G, R order, stride padded).</summary>
        public static byte[] Pixels(Bitmap bitmap, out int stride)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                stride = data.Stride;
                var bytes = new byte[data.Stride * bitmap.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        public static Bitmap Crop(Bitmap source, long x, long y, long width, long height)
        {
            x = Math.Max(0, Math.Min(x, source.Width - 1));
            y = Math.Max(0, Math.Min(y, source.Height - 1));
            width = Math.Max(1, Math.Min(width, source.Width - x));
            height = Math.Max(1, Math.Min(height, source.Height - y));
            var result = source.Clone(new Rectangle((int)x, (int)y, (int)width, (int)height), PixelFormat.Format24bppRgb);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            return result;
        }

        public static Bitmap Scale(Bitmap source, double factorX, double factorY)
        {
            int width = Math.Max(1, (int)Math.Round(source.Width * factorX));
            int height = Math.Max(1, (int)Math.Round(source.Height * factorY));
            var result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            result.SetResolution((float)(source.HorizontalResolution * factorX), (float)(source.VerticalResolution * factorY));
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, 0, 0, width, height);
            }
            return result;
        }

        /// <summary>Counts the 256 levels of red, green and blue.</summary>
        public static int[][] Histogram(Bitmap bitmap)
        {
            int stride;
            var pixels = Pixels(bitmap, out stride);
            var counts = new[] { new int[256], new int[256], new int[256] };
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int i = y * stride + x * 3;
                    counts[0][pixels[i + 2]]++;
                    counts[1][pixels[i + 1]]++;
                    counts[2][pixels[i]]++;
                }
            }
            return counts;
        }

        /// <summary>Error diffusion (Floyd-Steinberg) of the luminance to 1 bit; true = ink.</summary>
        public static bool[,] Dither(Bitmap bitmap)
        {
            int stride;
            var pixels = Pixels(bitmap, out stride);
            int w = bitmap.Width, h = bitmap.Height;
            var lum = new float[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * stride + x * 3;
                    lum[y * w + x] = 0.299f * pixels[i + 2] + 0.587f * pixels[i + 1] + 0.114f * pixels[i];
                }
            var ink = new bool[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float old = lum[y * w + x];
                    float now = old < 128 ? 0 : 255;
                    ink[y, x] = now == 0;
                    float err = old - now;
                    if (x + 1 < w) lum[y * w + x + 1] += err * 7 / 16;
                    if (y + 1 < h)
                    {
                        if (x > 0) lum[(y + 1) * w + x - 1] += err * 3 / 16;
                        lum[(y + 1) * w + x] += err * 5 / 16;
                        if (x + 1 < w) lum[(y + 1) * w + x + 1] += err * 1 / 16;
                    }
                }
            return ink;
        }

        public static void WritePgf(string fileName, Bitmap bitmap)
        {
            var ink = Dither(bitmap);
            int w = bitmap.Width, h = bitmap.Height;
            using (var writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(PgfMagic.ToCharArray());
                writer.Write(w);
                writer.Write(h);
                writer.Write(bitmap.HorizontalResolution);
                writer.Write(bitmap.VerticalResolution);
                var line = new byte[(w + 7) / 8];
                for (int y = 0; y < h; y++)
                {
                    Array.Clear(line, 0, line.Length);
                    for (int x = 0; x < w; x++)
                        if (ink[y, x]) line[x / 8] |= (byte)(0x80 >> (x % 8));
                    writer.Write(line);
                }
            }
        }

        public static bool IsPgf(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var magic = new byte[4];
                return stream.Read(magic, 0, 4) == 4 && System.Text.Encoding.ASCII.GetString(magic) == PgfMagic;
            }
        }

        public static Bitmap ReadPgf(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (new string(reader.ReadChars(4)) != PgfMagic) throw new InvalidDataException("Not a PGF file: " + fileName);
                int w = reader.ReadInt32(), h = reader.ReadInt32();
                float dpiX = reader.ReadSingle(), dpiY = reader.ReadSingle();
                var result = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                result.SetResolution(dpiX, dpiY);
                var data = result.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                var row = new byte[data.Stride];
                for (int y = 0; y < h; y++)
                {
                    var line = reader.ReadBytes((w + 7) / 8);
                    for (int x = 0; x < w; x++)
                    {
                        byte v = (line[x / 8] & (0x80 >> (x % 8))) != 0 ? (byte)0 : (byte)255;
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = v;
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                }
                result.UnlockBits(data);
                return result;
            }
        }

        /// <summary>Writes a bitmap in the format of the writer type or, without one, of the file extension.</summary>
        public static void Save(Bitmap bitmap, string fileName, string type)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(directory);
            string kind = (string.IsNullOrEmpty(type) ? Path.GetExtension(fileName).TrimStart('.') : type).ToLowerInvariant();
            if (kind == "pgf")
            {
                WritePgf(fileName, bitmap);
                return;
            }
            ImageFormat format;
            switch (kind)
            {
                case "tif": case "tiff": format = ImageFormat.Tiff; break;
                case "jpg": case "jpeg": format = ImageFormat.Jpeg; break;
                case "bmp": format = ImageFormat.Bmp; break;
                case "gif": format = ImageFormat.Gif; break;
                default: format = ImageFormat.Png; break;
            }
            bitmap.Save(fileName, format);
        }

        /// <summary>A white page of the given size with a frame and a caption.</summary>
        public static Bitmap Page(long width, long height, double dpiX, double dpiY, string caption)
        {
            var result = new Bitmap((int)Math.Max(1, width), (int)Math.Max(1, height), PixelFormat.Format24bppRgb);
            result.SetResolution((float)dpiX, (float)dpiY);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Black, 0, 0, result.Width - 1, result.Height - 1);
                if (!string.IsNullOrEmpty(caption))
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6f, result.Height / 40f), GraphicsUnit.Pixel))
                    {
                        g.DrawString(caption, font, Brushes.Black, new RectangleF(4, 4, result.Width - 8, result.Height - 8));
                    }
                }
            }
            return result;
        }

        /// <summary>The scanner's test picture: colour bars, a grey ramp and a grid, drawn at the given size.</summary>
        public static Bitmap TestPicture(long width, long height, double dpi)
        {
            var result = Page(width, height, dpi, dpi, null);
            using (var g = Graphics.FromImage(result))
            {
                var colors = new[] { Color.Cyan, Color.Magenta, Color.Yellow, Color.Black, Color.Red, Color.Green, Color.Blue, Color.White };
                float barWidth = result.Width / (float)colors.Length;
                for (int i = 0; i < colors.Length; i++)
                    using (var brush = new SolidBrush(colors[i]))
                        g.FillRectangle(brush, i * barWidth, 0, barWidth + 1, result.Height / 3f);
                using (var ramp = new LinearGradientBrush(new Rectangle(0, 0, result.Width, Math.Max(1, result.Height / 3)), Color.Black, Color.White, 0f))
                    g.FillRectangle(ramp, 0, result.Height / 3f, result.Width, result.Height / 3f);
                float step = (float)Math.Max(4, dpi / 2.54);
                for (float x = 0; x < result.Width; x += step) g.DrawLine(Pens.Gray, x, 2 * result.Height / 3f, x, result.Height);
                for (float y = 2 * result.Height / 3f; y < result.Height; y += step) g.DrawLine(Pens.Gray, 0, y, result.Width, y);
            }
            return result;
        }

        /// <summary>Reduces to the bits a pixel that the caller asked for (1: black and white, 8: grey, else colour).</summary>
        public static Bitmap Reduce(Bitmap source, int bits)
        {
            if (bits >= 24) return source;
            int stride;
            var pixels = Pixels(source, out stride);
            bool[,] ink = bits == 1 ? Dither(source) : null;
            var data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < source.Height; y++)
                for (int x = 0; x < source.Width; x++)
                {
                    int i = y * stride + x * 3;
                    byte v = ink != null ? (ink[y, x] ? (byte)0 : (byte)255) : (byte)(0.299 * pixels[i + 2] + 0.587 * pixels[i + 1] + 0.114 * pixels[i]);
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = v;
                }
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            source.UnlockBits(data);
            return source;
        }
    }
}
