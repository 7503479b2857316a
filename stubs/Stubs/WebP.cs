// Stand-in for WebPWrapper (libwebp wrapper): reads the picture size from the WebP header and returns a blank bitmap of that size.
using System;
using System.Drawing;

namespace WebPWrapper
{
    public struct WebPDecoderOptions { }

    public class WebP : IDisposable
    {
        /// <summary>
        /// The options are ignored, while the wrapper applies them when decoding.
        /// </summary>
        public Bitmap Decode(byte[] rawWebP, WebPDecoderOptions options)
        {
            int width = 1, height = 1;
            string chunk = rawWebP.Length >= 30 ? System.Text.Encoding.ASCII.GetString(rawWebP, 12, 4) : string.Empty;
            if (chunk == "VP8 ")
            {
                width = BitConverter.ToUInt16(rawWebP, 26) & 0x3FFF;
                height = BitConverter.ToUInt16(rawWebP, 28) & 0x3FFF;
            }
            else if (chunk == "VP8L")
            {
                uint bits = BitConverter.ToUInt32(rawWebP, 21);
                width = (int)(bits & 0x3FFF) + 1;
                height = (int)((bits >> 14) & 0x3FFF) + 1;
            }
            else if (chunk == "VP8X")
            {
                width = (rawWebP[24] | rawWebP[25] << 8 | rawWebP[26] << 16) + 1;
                height = (rawWebP[27] | rawWebP[28] << 8 | rawWebP[29] << 16) + 1;
            }
            return new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
        }

        public void Dispose() { }
    }
}
