/*
 * Provider error for video server failures; constructors only forward, so ProviderException keeps
 * siteUrl and MediaInfo.
 */
namespace Rennonex.Downloader;

public class VideoServerException : ProviderException
{
    public VideoServerException(string message) : base(message)
    {
    }

    public VideoServerException(string message, string siteUrl) : base(message, siteUrl)
    {
    }

    public VideoServerException(string message, string siteUrl, MediaInfo mediaInfo)
        : base(message, siteUrl, mediaInfo)
    {
    }
}
