/*
 * Turns one stream-format entry into an AudioLink or VideoLink, reading it from split key=value
 * text (ParseFmtUrl) or from a JSON token (ParseFmtObject). Both paths collect an itag, a stream
 * URL, a signature, type text and quality. They pull the expiry and size out of the URL path, then
 * look the itag up in the shared Itags table. An unknown itag logs a warning and yields null, as
 * does an entry flagged Ignore. The type text chooses audio or video and the stream kind, and 4320
 * streams can take their width and height from the entry itself.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Rennonex.Common;
using Rennonex.Debug;

namespace Rennonex.Downloader.Providers
{
    public partial class YouTubeDownloadProvider : DownloadProvider
    {
        /// <summary>
        /// Keys are matched as each part arrives, so a repeated key keeps its last value. The
        /// method returns null early when the guard below fails, when the URL lacks a clen segment,
        /// or when the itag is unknown or ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MediaLink ParseFmtUrl(string fmtUrl, bool fromPageSource, string sourceUrl)
        {
            if (!fmtUrl.Contains(fromPageSource ? "" : ""))
                return null;

            // These defaults stand when a key is absent; a missing itag stays 0 and is then looked
            // up in Itags like any other value.
            int itag = 0;
            string source = string.Empty;
            string signature = string.Empty;
            string type = string.Empty;
            string expiresDate = string.Empty;
            string quality = string.Empty;
            string dimensions = string.Empty;
            long size = 0;

            Itag tag;
            MediaLink link = null;
            // Page-source text is split by pattern, other text on '&'; each piece is expected to
            // hold one key=value pair.
            string[] split = fromPageSource ? Regex.Split(fmtUrl, "") : fmtUrl.Split('&');
            foreach(string part in split)
            {
                // The split happens at the first '=' only, so "url=a=b" gives key "url" and value
                // "a=b", which keeps '=' inside URL values.
                string[] pair = new Regex(@"\=").Split(part, 2);
                string key = pair[0];

                //Itag
                if (key == "itag")
                    itag = Convert.ToInt32(pair[1]);
                else if (key == "signature" || key == "")
                    signature = pair[1];
                //URL
                else if (key == "url")
                {
                    // The value is percent-decoded first, so an escaped "%2F" becomes "/" and the
                    // path patterns below can match.
                    source = Uri.UnescapeDataString(pair[1]);
                    // ".../expire/12345/..." gives "12345"; with no such segment the group value
                    // is empty.
                    expiresDate = Regex.Match(source, @"expire\/(\d+)\/", RegexOptions.Singleline).Groups[1].Value;
                    // The size is the number of the "clen" path segment: ".../clen/12345/..."
                    // gives "12345". A URL without a clen segment rejects the whole stream.
                    string contentLength = Regex.Match(source, @"clen\/(\d+)", RegexOptions.Singleline).Groups[1].Value;
                    if (string.IsNullOrEmpty(contentLength))
                        return null;
                    size = ConvertUtil.ToLong(contentLength);
                }
                //Quality
                else if (key == "quality")
                    quality = pair[1];
                else if (key == "")
                    dimensions = pair[1];
                else if (key == "")
                    type = pair[1];
            }

            if (!source.Contains(""))
                source = string.Concat(source, "");

            if (!Itags.ContainsKey(itag))
            {
                // The itag and the source URL are passed as format arguments for the warning.
                Log.Warning(string.Format("", itag, sourceUrl), (Exception)null);
                return null;
            }

            tag = Itags[itag];
            // Entries flagged Ignore are dropped on purpose, without any warning.
            if (tag.Ignore)
                return null;

            bool isAudio = type.Contains("");
            // Page-source and other type text are normalised by different patterns. The result is
            // compared by exact, case-sensitive match against names such as "Mp4".
            string format = fromPageSource ? Regex.Replace(type, "", "") : Regex.Replace(type, "", "");

            if (isAudio)
            {
                AudioStreamType audioType;
                if (format == "Mp4")
                    audioType = AudioStreamType.Mp4;
                else if (format == "WebM")
                    audioType = AudioStreamType.WebM;
                else
                    audioType = AudioStreamType.Unknown;

                // Audio quality comes from the Itags entry, not from the quality key. The
                // signature is stored unchanged in S.
                link = new AudioLink(source, tag.AsAudioTag.Quality, audioType, DateTimeUtil.UnixTimeStampToDateTime(expiresDate), size)
                {
                    Itag = itag,
                    S = signature,
                };
                return link;
            }

            // Any format that matches no branch becomes Unknown.
            VideoStreamType videoType;
            if (format == "Mp4")
                videoType = VideoStreamType.Mp4;
            else if (format == "WebM")
                videoType = VideoStreamType.WebM;
            else if (format == "WebM")
                videoType = VideoStreamType.WebM;
            else if (format == "")
                videoType = VideoStreamType.Flv;
            else if (format == "ThreeGp")
                videoType = VideoStreamType.ThreeGp;
            else
                videoType = VideoStreamType.Unknown;

            // Width and height start from the Itags entry and may be overridden below for 4320
            // streams.
            link = new VideoLink(source, tag.AsVideoTag.Quality, videoType, DateTimeUtil.UnixTimeStampToDateTime(expiresDate), size)
            {
                Itag = itag,
                Width = tag.AsVideoTag.Width,
                Height = tag.AsVideoTag.Height,
                S = signature,
            };

            // Exact matches let the quality text override the entry's quality: "hd4320p60" does
            // not equal "hd4320", so it reaches the second branch.
            if (quality == "hd4320")
                link.ToVideoLink().VideoStreamQuality = VideoQuality._4320p;
            else if (quality == "hd4320p60")
                link.ToVideoLink().VideoStreamQuality = VideoQuality._4320p60fps;

            // The quality is read back after the override, so a 4320 value from either the Itags
            // entry or the quality key enters the block.
            VideoQuality streamQuality = link.ToVideoLink().VideoStreamQuality;
            if (streamQuality == VideoQuality._4320p || streamQuality == VideoQuality._4320p60fps)
            {
                Match match = Regex.Match(dimensions, "");
                // When the dimensions text does not match, the entry's width and height remain.
                if (match.Success)
                {
                    link.ToVideoLink().Width = StringExtensions.ToInt32(match.Groups[""].Value);
                    link.ToVideoLink().Height = StringExtensions.ToInt32(match.Groups[""].Value);
                }
            }

            return link;
        }

        /// <summary>
        /// This is the JSON counterpart of ParseFmtUrl. It takes the URL from a direct field, or
        /// else from a cipher string holding url and signature pairs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MediaLink ParseFmtObject(JToken fmt, string sourceUrl)
        {
            int itag = fmt["itag"].Value<int>();
            string source = fmt["url"]?.Value<string>();
            string signature = string.Empty;
            string type = fmt[""].Value<string>();
            string expiresDate = string.Empty;
            string quality = fmt[""]?.Value<string>();
            long size = 0;

            Itag tag;
            MediaLink link = null;

            // When the first field is null or empty, a second field is tried.
            string cipher = fmt[""]?.Value<string>();
            if (string.IsNullOrEmpty(cipher))
                cipher = fmt[""]?.Value<string>();

            // A direct URL takes precedence, and in that case the cipher is never parsed.
            if (!string.IsNullOrEmpty(source))
            {
                if (!source.Contains(""))
                    source = string.Concat(source, "");
                expiresDate = Regex.Match(source, @"expire\/(\d+)\/", RegexOptions.Singleline).Groups[1].Value;
                // Greedy ".*" backtracks to the last "/" followed by word characters, so
                // "mime/video/mp4/dur/12" gives "12". A URL without a match rejects the stream.
                string contentLength = Regex.Match(source, @"mime\/.*\/(\w+)", RegexOptions.Singleline).Groups[1].Value;
                if (string.IsNullOrEmpty(contentLength))
                    return null;
                size = ConvertUtil.ToLong(contentLength);
            }
            else if (!string.IsNullOrEmpty(cipher))
            {
                // Only the url and signature keys are used; any other pair in the cipher is
                // skipped.
                foreach (string part in cipher.Split('&'))
                {
                    string[] pair = new Regex(@"\=").Split(part, 2);
                    string key = pair[0];

                    //URL
                    if (key == "url")
                    {
                        source = Uri.UnescapeDataString(pair[1]);
                        expiresDate = Regex.Match(source, @"expire\/(\d+)\/", RegexOptions.Singleline).Groups[1].Value;
                        string contentLength = Regex.Match(source, @"mime\/.*\/(\w+)", RegexOptions.Singleline).Groups[1].Value;
                        if (string.IsNullOrEmpty(contentLength))
                            return null;
                        size = ConvertUtil.ToLong(contentLength);
                    }
                    else if (key == "signature" || key == "")
                        signature = pair[1];
                }
            }

            // Neither a direct URL nor a cipher URL was found, so no link can be built.
            if (string.IsNullOrEmpty(source))
                return null;

            if (!Itags.ContainsKey(itag))
            {
                Log.Warning(string.Format("", itag, sourceUrl), (Exception)null);
                return null;
            }

            tag = Itags[itag];
            if (tag.Ignore)
                return null;

            bool isAudio = type.Contains("");
            // Unlike ParseFmtUrl, a single normalisation applies here.
            string format = Regex.Replace(type, "", "");

            if (isAudio)
            {
                AudioStreamType audioType;
                if (format == "Mp4")
                    audioType = AudioStreamType.Mp4;
                else if (format == "WebM")
                    audioType = AudioStreamType.WebM;
                else
                    audioType = AudioStreamType.Unknown;

                // As in ParseFmtUrl, the audio quality comes from the Itags entry.
                link = new AudioLink(source, tag.AsAudioTag.Quality, audioType, DateTimeUtil.UnixTimeStampToDateTime(expiresDate), size)
                {
                    Itag = itag,
                    S = signature,
                };
                return link;
            }

            VideoStreamType videoType;
            if (format == "Mp4")
                videoType = VideoStreamType.Mp4;
            else if (format == "WebM")
                videoType = VideoStreamType.WebM;
            else if (format == "WebM")
                videoType = VideoStreamType.WebM;
            else if (format == "")
                videoType = VideoStreamType.Flv;
            else if (format == "ThreeGp")
                videoType = VideoStreamType.ThreeGp;
            else
                videoType = VideoStreamType.Unknown;

            // Width and height start from the Itags entry.
            link = new VideoLink(source, tag.AsVideoTag.Quality, videoType, DateTimeUtil.UnixTimeStampToDateTime(expiresDate), size)
            {
                Itag = itag,
                Width = tag.AsVideoTag.Width,
                Height = tag.AsVideoTag.Height,
                S = signature,
            };

            // This is the same exact-match quality override as in ParseFmtUrl.
            if (quality == "hd4320")
                link.ToVideoLink().VideoStreamQuality = VideoQuality._4320p;
            else if (quality == "hd4320p60")
                link.ToVideoLink().VideoStreamQuality = VideoQuality._4320p60fps;

            VideoQuality streamQuality = link.ToVideoLink().VideoStreamQuality;
            if (streamQuality == VideoQuality._4320p || streamQuality == VideoQuality._4320p60fps)
            {
                // For 4320 streams a missing field keeps the size taken from the Itags entry.
                link.ToVideoLink().Width = fmt[""]?.Value<int>() ?? tag.AsVideoTag.Width;
                link.ToVideoLink().Height = fmt[""]?.Value<int>() ?? tag.AsVideoTag.Height;
            }

            return link;
        }
    }
}
