// Stand-in for CameraLibrary, which no registry here serves: reads and writes greyscale image files (binary PGM, 8-bit palette BMP).
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace CameraLibrary.Common.ImageSource
{
    public static class ImageFile
    {
        public static ImageB Read(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length > 2 && bytes[0] == 'P' && bytes[1] == '5') return ReadPgm(bytes);
            if (bytes.Length > 54 && bytes[0] == 'B' && bytes[1] == 'M') return ReadBmp8(bytes);
            throw new InvalidOperationException($"Unsupported image file '{path}' (binary PGM or 8-bit BMP expected).");
        }

        public static void WritePgm(string path, ImageB image)
        {
            using var s = File.Create(path);
            var header = System.Text.Encoding.ASCII.GetBytes($"P5\n{image.Width} {image.Height}\n255\n");
            s.Write(header);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    s.WriteByte(image[x, y]);
        }

        private static ImageB ReadPgm(byte[] b)
        {
            int pos = 2;
            int Next()
            {
                while (char.IsWhiteSpace((char)b[pos]) || b[pos] == '#')
                {
                    if (b[pos] == '#') while (b[pos] != '\n') pos++;
                    pos++;
                }
                int v = 0;
                while (char.IsDigit((char)b[pos])) v = v * 10 + (b[pos++] - '0');
                return v;
            }
            int w = Next(), h = Next(); Next();
            pos++;
            var img = new ImageB(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    img[x, y] = b[pos + y * w + x];
            return img;
        }

        private static ImageB ReadBmp8(byte[] b)
        {
            int offset = BitConverter.ToInt32(b, 10), w = BitConverter.ToInt32(b, 18), h = BitConverter.ToInt32(b, 22);
            short bpp = BitConverter.ToInt16(b, 28);
            if (bpp != 8) throw new InvalidOperationException("Only 8-bit BMP images are read.");
            int stride = (w + 3) & ~3;
            bool bottomUp = h > 0; h = Math.Abs(h);
            var img = new ImageB(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    img[x, y] = b[offset + (bottomUp ? h - 1 - y : y) * stride + x];
            return img;
        }
    }
}
