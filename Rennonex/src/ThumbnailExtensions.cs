/*
 * Downloads a thumbnail's image bytes and turns them into an Image. If the standard loader rejects
 * the data with an ArgumentException, a WebP decoder is tried instead. Any other failure in the
 * download or in either decoder returns null.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Net;
using Rennonex.Downloader;

namespace Rennonex;

public static class ThumbnailExtensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static System.Drawing.Image GetVideoThumbnailByThumbnailUrl(this Thumbnail givenThumbnail)
    {
        System.Drawing.Image result = null;
        byte[] imageData = null;
        try
        {
            using WebClient client = new WebClient();
            imageData = client.DownloadData(givenThumbnail.Url);
            result = System.Drawing.Image.FromStream(new MemoryStream(imageData));
        }
        catch (ArgumentException)
        {
            // Image.FromStream throws ArgumentException for formats it cannot read, and imageData
            // has already been downloaded by then.
            try
            {
                WebPWrapper.WebPDecoderOptions options = default(WebPWrapper.WebPDecoderOptions);
                WebPWrapper.WebP webP = new WebPWrapper.WebP();
                try
                {
                    result = webP.Decode(imageData, options);
                }
                finally
                {
                    if (webP != null)
                    {
                        webP.Dispose();
                    }
                }
            }
            catch
            {
            }
        }
        catch
        {
        }
        return result;
    }
}
