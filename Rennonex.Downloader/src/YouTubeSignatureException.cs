/*
 * Derives from ApplicationException, not ProviderException, so ProviderException handlers miss it.
 */
using System;

namespace Rennonex.Downloader;

public class YouTubeSignatureException : ApplicationException
{
    public YouTubeSignatureException(string message) : base(message)
    {
    }
}
