using System;
using System.Collections;
using System.Collections.Generic;

namespace Rennonex.Downloader;

public partial class ProviderException : ApplicationException
{
    /// <summary>
    /// Holds only the "Url" entry here; because Data exposes it, entries must be strings.
    /// </summary>
    private readonly Dictionary<string, string> _dictionary;

    /// <summary>
    /// Information about the Media which the Provider could not handle.
    /// </summary>
    public MediaInfo MediaInfo { get; private set; }

    /// <summary>
    /// Add additional data as Provider assemblies gain support
    /// the detection of the support feature.
    /// </summary>
    public override IDictionary Data
    {
        get { return _dictionary; }
    }

    /// <summary>
    /// Convience wrapper for web site URL.
    /// </summary>
    public string Url
    {
        get { return !_dictionary.ContainsKey("Url") ? null : _dictionary["Url"]; }
        // First value wins: once "Url" exists, including from the constructor, later assignments
        // are ignored.
        set
        {
            if (!_dictionary.ContainsKey("Url"))
                _dictionary.Add("Url", value);
        }
    }

    public ProviderException(string message) : base(message)
    {
        _dictionary = new(1);
    }

    public ProviderException(string message, string siteUrl) : this(message, siteUrl, null)
    {
    }

    public ProviderException(string message, string siteUrl, MediaInfo mediaInfo) : base(message)
    {
        _dictionary = new(1);
        _dictionary.Add("Url", siteUrl);
        this.MediaInfo = mediaInfo;
    }
}
