/*
 * Packs a string into an in-memory zip archive as a single UTF-8 entry named {} at best
 * compression, and reads that entry back out of a byte array or a stream. Unzip only works on
 * archives that hold an entry under that name, as Zip writes them.
 */
using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Rennonex.Downloader.Utils
{
    public static class ZipUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Zip(string text)
        {
            using (var compressedStream = new MemoryStream())
            using (var archive = new ZipFile())
            {
                archive.CompressionLevel = CompressionLevel.BestCompression;
                archive.AddEntry("{}", text, Encoding.UTF8);
                archive.Save(compressedStream);

                // Save has written the whole archive into the memory stream, so its contents are
                // the complete zip bytes.
                return compressedStream.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Unzip(byte[] bytes)
        {
            using (var inputStream = new MemoryStream(bytes))
            using (var archive = ZipFile.Read(inputStream))
            {
                var zippedFile = archive["{}"];
                // The buffer is pre-sized to the entry's uncompressed length; Convert.ToInt32
                // throws OverflowException for an entry larger than int.MaxValue bytes.
                using (var stream = new MemoryStream(Convert.ToInt32(zippedFile.UncompressedSize)))
                {
                    zippedFile.Extract(stream);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Unzip(Stream inputStream)
        {
            using (var archive = ZipFile.Read(inputStream))
            {
                var zippedFile = archive["{}"];
                // This is the same extraction as the byte-array overload, reading from the
                // caller's stream instead.
                using (var stream = new MemoryStream(Convert.ToInt32(zippedFile.UncompressedSize)))
                {
                    zippedFile.Extract(stream);

                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }
    }
}
