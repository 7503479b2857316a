/*
 * Provider error for unsupported content; constructors only forward to ProviderException, which
 * files siteUrl under the Url data key.
 */
using System;

namespace Rennonex.Downloader;

/// <summary>
/// Inside this namespace the name resolves to this type, not System.NotSupportedException.
/// </summary>
public class NotSupportedException : ProviderException
{
    public NotSupportedException(string message) : base(message)
    {
    }

    public NotSupportedException(string message, string siteUrl) : base(message, siteUrl)
    {
    }

    public NotSupportedException(string message, string siteUrl, MediaInfo mediaInfo)
        : base(message, siteUrl, mediaInfo)
    {
    }
}
