// An organization's logo for api/multimedia: a 64x64 PNG, a disc in a colour taken from the org code.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GarvaRel.Stubs.Server
{
    public static class LogoPng
    {
        private const int Size = 64;

        public static byte[] Create(string seed)
        {
            var hash = 17u;
            foreach (var c in seed ?? "")
            {
                hash = hash * 31 + c;
            }
            byte red = (byte)(64 + hash % 160), green = (byte)(64 + (hash >> 8) % 160), blue = (byte)(64 + (hash >> 16) % 160);

            // Raw scanlines: filter byte 0, then RGBA pixels.
            var raw = new byte[Size * (1 + Size * 4)];
            var centre = (Size - 1) / 2.0;
            for (int y = 0, i = 0; y < Size; y++)
            {
                raw[i++] = 0;
                for (var x = 0; x < Size; x++)
                {
                    var inside = (x - centre) * (x - centre) + (y - centre) * (y - centre) <= centre * centre;
                    raw[i++] = red;
                    raw[i++] = green;
                    raw[i++] = blue;
                    raw[i++] = inside ? (byte)255 : (byte)0;
                }
            }

            var header = new byte[13];
            WriteBigEndian(header, 0, Size);
            WriteBigEndian(header, 4, Size);
            header[8] = 8;  // bit depth
            header[9] = 6;  // colour type RGBA
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", Deflate(raw));
                WriteChunk(png, "IEND", Array.Empty<byte>());
                return png.ToArray();
            }
        }

        private static byte[] Deflate(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
                {
                    zlib.Write(data);
                }
                return output.ToArray();
            }
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            var buffer = new byte[4];
            WriteBigEndian(buffer, 0, (uint)data.Length);
            png.Write(buffer);
            png.Write(typeAndData);
            WriteBigEndian(buffer, 0, Crc32(typeAndData));
            png.Write(buffer);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
