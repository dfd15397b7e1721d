// Part of the stand-in for Texture2D.EncodeToPNG / LoadImage (UnityEngine.ImageConversion): a real PNG
// writer (8-bit RGBA, filter type 0, zlib via ZLibStream, CRC-32 computed here) and reader (8-bit RGB or
// RGBA, non-interlaced, all five row filters, CRCs checked). Pixels are handed over bottom row first,
// as Unity stores them; PNG rows run top to bottom.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class PngCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] theCrcTable;

        static uint Crc32(byte[] data, int offset, int count, uint crc = 0xFFFFFFFFu)
        {
            if (theCrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                theCrcTable = table;
            }
            for (int i = 0; i < count; i++) crc = theCrcTable[(crc ^ data[offset + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static uint ReadUInt(byte[] d, int o) => (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buffer = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buffer[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, buffer, 4, data.Length);
            WriteUInt(s, (uint)data.Length);
            s.Write(buffer, 0, buffer.Length);
            WriteUInt(s, Crc32(buffer, 0, buffer.Length) ^ 0xFFFFFFFFu);
        }

        public static byte[] Encode(int width, int height, Color32[] bottomUp)
        {
            int stride = width * 4;
            var raw = new byte[height * (stride + 1)];
            for (int row = 0; row < height; row++)
            {
                int o = row * (stride + 1);
                raw[o++] = 0; // filter type None
                int src = (height - 1 - row) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = bottomUp[src + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            var ihdr = new byte[13];
            ihdr[0] = (byte)(width >> 24); ihdr[1] = (byte)(width >> 16); ihdr[2] = (byte)(width >> 8); ihdr[3] = (byte)width;
            ihdr[4] = (byte)(height >> 24); ihdr[5] = (byte)(height >> 16); ihdr[6] = (byte)(height >> 8); ihdr[7] = (byte)height;
            ihdr[8] = 8; // bit depth
            ihdr[9] = 6; // colour type RGBA
            // compression 0, filter method 0, interlace 0
            using (var png = new MemoryStream())
            {
                png.Write(Signature, 0, Signature.Length);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        /// <summary>False for anything that is not a well-formed 8-bit RGB/RGBA non-interlaced PNG.</summary>
        public static bool TryDecode(byte[] data, out int width, out int height, out Color32[] bottomUp)
        {
            width = height = 0;
            bottomUp = null;
            try { return Decode(data, out width, out height, out bottomUp); }
            catch (InvalidDataException) { return false; }
        }

        static bool Decode(byte[] data, out int width, out int height, out Color32[] bottomUp)
        {
            width = height = 0;
            bottomUp = null;
            if (data == null || data.Length < Signature.Length) return false;
            for (int i = 0; i < Signature.Length; i++) if (data[i] != Signature[i]) return false;

            int channels = 0;
            bool haveHeader = false, ended = false;
            var idat = new MemoryStream();
            int pos = Signature.Length;
            while (pos + 12 <= data.Length)
            {
                uint length = ReadUInt(data, pos);
                if (length > (uint)(data.Length - pos - 12)) return false;
                int len = (int)length;
                string type = "" + (char)data[pos + 4] + (char)data[pos + 5] + (char)data[pos + 6] + (char)data[pos + 7];
                uint crc = Crc32(data, pos + 4, 4 + len) ^ 0xFFFFFFFFu;
                if (crc != ReadUInt(data, pos + 8 + len)) return false;
                int body = pos + 8;
                if (type == "IHDR")
                {
                    if (len != 13) return false;
                    uint w = ReadUInt(data, body), h = ReadUInt(data, body + 4);
                    byte depth = data[body + 8], colourType = data[body + 9];
                    if (w == 0 || h == 0 || w > 0x7FFFFFFF || h > 0x7FFFFFFF || (long)w * h > (1L << 26)) return false;
                    // Only bit depth 8 with colour type 2 or 6 is accepted, so palette, greyscale
                    // and 16-bit PNGs give false here, whereas Unity's LoadImage also loads those
                    // as well as JPG data.
                    if (depth != 8 || (colourType != 2 && colourType != 6)) return false;
                    if (data[body + 10] != 0 || data[body + 11] != 0 || data[body + 12] != 0) return false;
                    width = (int)w; height = (int)h;
                    channels = colourType == 6 ? 4 : 3;
                    haveHeader = true;
                }
                else if (type == "IDAT")
                {
                    if (!haveHeader) return false;
                    idat.Write(data, body, len);
                }
                else if (type == "IEND")
                {
                    ended = true;
                    break;
                }
                pos += 12 + len;
            }
            if (!haveHeader || !ended || idat.Length == 0) return false;

            int stride = width * channels;
            var raw = new byte[(long)height * (stride + 1)];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0;
                while (read < raw.Length)
                {
                    int n = z.Read(raw, read, raw.Length - read);
                    if (n <= 0) return false;
                    read += n;
                }
            }

            var prev = new byte[stride];
            var cur = new byte[stride];
            bottomUp = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int o = row * (stride + 1);
                byte filter = raw[o++];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[o + i];
                    int a = i >= channels ? cur[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    switch (filter)
                    {
                        case 0: break;
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) >> 1; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                        default: return false;
                    }
                    cur[i] = (byte)x;
                }
                int dst = (height - 1 - row) * width;
                for (int px = 0; px < width; px++)
                {
                    int s = px * channels;
                    bottomUp[dst + px] = new Color32(cur[s], cur[s + 1], cur[s + 2], channels == 4 ? cur[s + 3] : (byte)255);
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }
    }
}
