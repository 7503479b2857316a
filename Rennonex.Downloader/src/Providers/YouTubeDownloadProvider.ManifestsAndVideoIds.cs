/*
 * Turns YouTube stream descriptions into media link objects and finds video ids in URLs and pages.
 * A DASH manifest is parsed as XML, and each Representation becomes a VideoLink or AudioLink,
 * typed by its itag and sized from its URL. SetDashAudioLinks then processes the finished list. An
 * HLS playlist is split by regex into entries, and each entry becomes a live VideoLink. Both link
 * builders read the shared Itags table.
 */
namespace Rennonex.Downloader.Providers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Text.RegularExpressions;
	using System.Xml.Linq;
	using Common;
	using Debug;
	using SereneUtils;

	public partial class YouTubeDownloadProvider : DownloadProvider
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<MediaLink> GetLinksFromDashManifest(string dashManifest, string sourceUrl)
		{
            XDocument doc = XDocument.Parse(dashManifest);
            XNamespace ns = doc.Root.GetDefaultNamespace();
            // The manifest's default namespace must be added to the element name, or no
            // Representation would match; Descendants also finds them when they are nested inside
            // AdaptationSet or Period.
            List<XElement> representations = doc.Root.Descendants(ns + "Representation").ToList<XElement>();
            List<MediaLink> links = new List<MediaLink>(representations.Count);

            foreach (XElement element in representations)
            {
                // Any exception inside this block, such as a missing id, BaseURL or width
                // attribute or a number that won't parse, silently drops only that representation.
                try
                {
                    Itag itag;
                    int itagInt = element.Attribute("id").Value.ToInt32();
                    string url = element.Element(ns + "BaseURL").Value.Remove("source/youtube/");
                    // The size comes from a URL path segment, so ".../clen/48213/..." gives 48213.
                    // A URL without clen gets size 0 and is skipped below.
                    string size = Regex.Match(url, "clen/([\\d]+)", RegexOptions.Singleline).Groups[1].Value;
                    long calculatedSize = !string.IsNullOrEmpty(size) ? size.ToInt64() : 0;

                    if (calculatedSize == 0)
                    {
                        continue;
                    }

                    string expireUnix = Regex.Match(url, "expire/([\\d]+)", RegexOptions.Singleline).Groups[1].Value;

                    // The parameter is appended only when the URL does not already mention it, so
                    // it is never added twice.
                    if (!url.Contains("ratebypass"))
                    {
                        url += "&ratebypass=yes";
                    }

                    if (Itags.ContainsKey(itagInt))
                    {
                        itag = Itags[itagInt];
                    }
                    else
                    {
                        Log.Warning("itag not supported: " + itagInt);
                        // An unknown itag falls back to whichever tag the table enumerates first,
                        // so its quality and stream type only approximate the real stream.
                        itag = Itags.Values.First<Itag>();
                    }

                    // Width and height are read only for video tags; audio representations need
                    // not carry them.
                    if (itag.IsVideoTag)
                    {
                        int width = element.Attribute("width").Value.ToInt32();
                        int height = element.Attribute("height").Value.ToInt32();

                        VideoLink link = new VideoLink(
                            url, 
                            itag.AsVideoTag.Quality, 
                            itag.AsVideoTag.StreamType, 
                            DateTimeUtil.UnixTimeStampToDateTime(expireUnix), 
                            calculatedSize)
                        {
                            SourceUrl = sourceUrl,
                            Itag = itagInt,
                            Width = width,
                            Height = height,
                            IsDash = true
                        };

                        links.Add(link);
                    }
                    else
                    {
                        AudioLink link = new AudioLink(
                            url,
                            itag.AsAudioTag.Quality,
                            itag.AsAudioTag.StreamType,
                            DateTimeUtil.UnixTimeStampToDateTime(expireUnix),
                            calculatedSize)
                        {
                            SourceUrl = sourceUrl,
                            Itag = itagInt
                        };

                        links.Add(link);
                    }
                }
                catch
                {
                }
            }

            // This runs after every representation is handled, so it sees all the audio and video
            // links from this manifest together.
            SetDashAudioLinks(links);
			return links;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<MediaLink> GetLinksFromM3U8(string m3u8, string sourceUrl)
		{
			var links = new List<MediaLink>();

			// Each match is one non-empty line followed by any lines that begin with '#'. A
			// playlist line and its tag lines therefore form a single entry.
			var matches = Regex.Matches(m3u8, @"(?mi).+(?:\n#.+)*$", RegexOptions.Multiline);

			foreach (Match match in matches)
			{
				var value = match.Value;

				// An entry without an itag segment keeps 0 and is dropped below unless the table
				// has a key 0.
				var itag = 0;
				var itagMatch = Regex.Match(value, @"itag/([\d]+)");
				if (itagMatch.Success)
				{
					itag = itagMatch.Groups[1].Value.ToInt32();
				}

				var expire = string.Empty;
				var expireMatch = Regex.Match(value, @"expire/([\d]+)");
				if (expireMatch.Success)
				{
					expire = expireMatch.Groups[1].Value;
				}

				var signature = String.Empty;
				var signatureMatch = Regex.Match(value, @"signature/([\w.]+)");
				if (signatureMatch.Success)
				{
					signature = signatureMatch.Groups[1].Value;
				}

                Itag tag;
                if (Itags.ContainsKey(itag))
                {
                    tag = Itags[itag];
                }
                else
                {
                    Log.Warning("itag not supported: " + itag);
                    continue;
                }

				// The playlist gives no byte length, so the size is 0. Width and height come from
				// the itag table, not from the playlist.
				VideoLink videoLink = new VideoLink(
					value,
					tag.AsVideoTag.Quality,
					tag.AsVideoTag.StreamType,
					DateTimeUtil.UnixTimeStampToDateTime(expire),
					0)
				{
					Itag = itag,
					IsLive = true,
					Width = tag.Width,
					Height = tag.Height,
					Signature = signature
				};

				links.Add(videoLink);
			}

			return links;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetVideoId(string url)
		{
			return GetVideoIdStatic(url);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetVideoIdStatic(string url)
		{
			var match = Regex.Match(url, @"(?im)(?:https?.+?youtu(?:\.be|be\.com)\/(?:(?:watch(?:\?v=|\/)|embed\/|v\/|)([\w\-_]{11}))+)", RegexOptions.IgnoreCase);
			if (!match.Success)
			{
				return null;
			}

			return match.Groups["1"].Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetYouTubeVideoIdFromVideoLink(string url)
		{
			// The page is fetched with a fixed User-Agent header. The id is then cut from the
			// first "videoId" JSON value in the HTML.
			var htmlString = Rennonex.Common.HttpClientEx.GetString(url, "GET", null, new Dictionary<string, string> { { "User-Agent", CommonUserAgentOtherWeb } });
			return htmlString.SubstringBetween("\"videoId\":\"", "\"");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetYouTubeVideoIdFromSafeShare(string url)
		{
			var htmlString = Rennonex.Common.HttpClientEx.GetString(url, "GET", null, new Dictionary<string, string> { { "User-Agent", CommonUserAgentOtherWeb } });
			return htmlString.JustAfter("<iframe src=\"https://www.youtube.com/embed/", "?rel=");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NormalizeUrl(ref string url)
		{
			if (!url.StartsWith("http://") && !url.StartsWith("https://"))
			{
				url = "https://" + url;
			}
		}
	}
}
