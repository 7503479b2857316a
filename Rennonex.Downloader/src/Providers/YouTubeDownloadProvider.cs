/*
 * Builds a VideoInfo (title, duration, description, thumbnails, media links, subtitles) for
 * YouTube video and playlist URLs as the work of a background worker. OnDoWork sends a string
 * array to bulk handling and a single URL to either single-video or playlist handling, depending
 * on the playlist regex and the user's preference. Single-video handling rewrites short and embed
 * links into watch URLs and fetches the page. It then tries the embedded player response JSON,
 * then the page source, then a fallback. Adaptive formats mark entries in the static Itags table,
 * which all instances share. The wait handle is signalled after the worker completes, so callers
 * can block until a result exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rennonex.Common;
using Rennonex.Localization;

namespace Rennonex.Downloader.Providers
{
    public partial class YouTubeDownloadProvider : DownloadProvider
    {
        /// <summary>
        /// Group 1 holds the encrypted signature inside a DASH manifest URL; the whole match is
        /// later replaced with "/signature/" plus the decrypted value.
        /// </summary>
        private readonly Regex _dashManifestEncryptedSignatureRegex;
        private readonly Regex _thumbnailsRegex;
        private readonly Regex _playlistContinuationRegex;
        /// <summary>
        /// Set only in OnRunWorkerCompleted; as an AutoResetEvent it releases one waiter and then
        /// resets itself.
        /// </summary>
        private readonly AutoResetEvent _waitHandle;
        /// <summary>
        /// Static and keyed by itag number, so an IsAdaptive flag set while parsing one video stays
        /// set for every later video and instance.
        /// </summary>
        private static readonly Dictionary<int, Itag> Itags;

        public WaitHandle WaitHandle
        {
            get { return this._waitHandle; }
        }

        public override string VideoUrlPattern
        {
            // Matches youtu.be/ short links, youtube.com/v/ links and youtube.com/watch links.
            get { return @"youtu(\.be/|be\.com/v/|be\.com/watch)"; }
        }

        public override string PlaylistUrlPattern
        {
            get { return @"youtu(?:\.be/|be\.com/).+list=([\w-]+)"; }
        }

        protected override string GetMediaTitle(string pageData)
        {
            string videoTitle = pageData.JustAfter("<meta property=\"og:title\" content=\"", "\">");

            // An empty og:title falls back to the base provider's title extraction.
            if (String.IsNullOrEmpty(videoTitle))
                videoTitle = base.GetMediaTitle(pageData);

            // Returns null or empty unchanged so the Replace chain below never runs on null.
            if (String.IsNullOrEmpty(videoTitle))
                return videoTitle;

            // Decodes only &quot; and &amp;, and removes "- YouTube" wherever it occurs, so "A
            // &amp; B - YouTube" becomes "A & B " with its trailing space kept.
            return videoTitle.Replace("&quot;", "\"").Replace("&amp;", "&").Replace("- YouTube", String.Empty);
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            string url = e.Argument as string;

            // Any argument that is not a string is treated as a string array of URLs.
            if (url == null)
            {
                e.Result = this.HandleBulkUrls((string[])e.Argument);
                return;
            }

            // Matched before NormalizeUrl runs, so the list id comes from the URL as it was given.
            Match playlistMatch = Regex.Match(url, this.PlaylistUrlPattern);
            this.NormalizeUrl(ref url);

            if (!playlistMatch.Success)
            {
                e.Result = this.HandleSingleVideo(url);
                return;
            }

            try
            {
                // A playlist URL is handled as a single video only when it contains "list=" and
                // the preference is explicitly Video; a null preference means playlist.
                e.Result = url.Contains("list=") && this.VideoOrPlaylistPreference.HasValue && this.VideoOrPlaylistPreference.Value == VideoOrPlaylistChoice.Video
                               ? this.HandleSingleVideo(url)
                               : this.HandlePlaylist(url, playlistMatch.Groups[1].Value);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported through e.Cancel instead of as a worker error.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                Logger.LogEvent("OnDoWork error: " + url, ex.WithLineNumber());
                // Rethrown after logging so the completed event receives it as the worker's Error.
                throw;
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            // Signalled after the base handler so waiters resume only once completion handling has
            // run.
            this._waitHandle.Set();
        }

        private VideoInfo HandleSingleVideo(string url)
        {
            try
            {
                // A youtu.be short link is rewritten to a canonical watch URL built from its id.
                if (url.Contains("youtu.be/"))
                {
                    string videoId = this.GetYouTubeVideoIdFromVideoLink(url);
                    url = "https://www.youtube.com/watch?v=" + videoId;
                }
                else if (url.Contains("/embed/"))
                {
                    string videoId = this.GetYouTubeVideoIdFromSafeShare(url);
                    // An embed URL with no recoverable id is rejected with NotSupportedException,
                    // which passes through the catch below.
                    if (!String.IsNullOrEmpty(videoId))
                        url = "https://www.youtube.com/watch?v=" + videoId;

                    else
                        throw new NotSupportedException(Strings.NotYouTubeVideo, url);
                }

                string pageData = HttpClientEx.GetString(url);

                return this.HandleSingleVideo(url, pageData);
            }
            catch (NotSupportedException)
            {
                // NotSupportedException reaches the caller; any other failure is logged and the
                // web fallback is tried instead.
                throw;
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Exception in YoutubeDl.HandleSingleVideoFromPlayerConfig", ex.WithLineNumber().WithData("url", url));
            }

            return this.HandleSingleVideoWebFallback(url);
        }

        private VideoInfo HandleSingleVideo(string url, string pageData)
        {
            var videoInfo = new VideoInfo { SourceUrl = url };
            try
            {
                // videoInfo is filled in place. If the player config yields no links, the same
                // partly filled object goes on to page-source parsing and then to the fallback.
                if (this.HandleSingleVideoFromPlayerConfig(pageData, ref videoInfo))
                    return videoInfo;
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Exception in YoutubeDl.HandleSingleVideoFromPlayerConfig", ex.WithLineNumber());
            }
            if (this.HandleSingleVideoFromPageSource(pageData, ref videoInfo))
                return videoInfo;
            return HandleSingleVideoFallback(url, videoInfo);
        }

        private bool HandleSingleVideoFromPlayerConfig(string pageData, ref VideoInfo videoInfo, string playerResponseRaw = null, string html5PlayerPath = null)
        {
            // A caller-supplied player response skips page parsing and the playability check
            // below.
            bool fromPlayerResponse = playerResponseRaw != null;

            if (!fromPlayerResponse)
            {
                // The "};" terminator cuts off the JSON's closing brace, which is restored on the
                // next step.
                playerResponseRaw = pageData.JustAfter("var ytInitialPlayerResponse = ", "};");
                if (String.IsNullOrEmpty(playerResponseRaw))
                    return false;

                playerResponseRaw = playerResponseRaw + "}";

                // Accepts both attribute orders of the player/base script tag.
                html5PlayerPath = pageData.JustAfter("<script name=\"player/base\" src=\"", "\">")
                                  ?? pageData.JustAfter("<script src=\"", "\" name=\"player/base\">");
            }

            JObject playerResponse = (JObject)JsonConvert.DeserializeObject(playerResponseRaw);
            var videoDetails = playerResponse["videoDetails"];
            if (videoDetails == null)
                return false;

            // '+' characters in title and description become spaces.
            videoInfo.Title = ((string)videoDetails["title"]).Replace('+', ' ');
            videoInfo.Duration = videoDetails["lengthSeconds"].Value<int>();
            videoInfo.Description = videoDetails["shortDescription"].Value<string>().Replace('+', ' ');

            foreach (JToken thumbnail in videoDetails["thumbnail"]["thumbnails"])
            {
                videoInfo.Thumbnails.Add(new Thumbnail(thumbnail["url"].Value<string>(), thumbnail["width"].Value<int>(), thumbnail["height"].Value<int>()));
            }

            string playabilityStatus = playerResponse["playabilityStatus"]["status"].Value<string>();
            // A non-OK status throws only for page-parsed responses. LOGIN_REQUIRED maps to "Login
            // required"; other statuses use their reason text. The exception carries the partly
            // filled videoInfo.
            if (playabilityStatus != "OK" && !fromPlayerResponse)
            {
                string reason = playerResponse["playabilityStatus"]["reason"].Value<string>().Replace('+', ' ');
                throw new NotSupportedException(playabilityStatus == "LOGIN_REQUIRED" ? "Login required" : reason, videoInfo.SourceUrl, videoInfo);
            }

            var links = new List<MediaLink>();

            JToken isLiveToken = videoDetails["isLive"];
            // A missing isLive token stays null, so only an explicit true counts as live.
            bool? isLive = isLiveToken != null ? isLiveToken.Value<bool>() : (bool?)null;
            bool isLiveContent = videoDetails["isLiveContent"].Value<bool>();

            // Live broadcasts return only HLS links, and return true even when that list is empty.
            if (isLive == true && isLiveContent)
            {
                // This is the M3U8 (Bitrate streaming) file.
                string hlsManifestFileUrl = playerResponse["streamingData"]["hlsManifestUrl"].Value<string>();
                string hlsManifestFileContent = HttpClientEx.GetString(hlsManifestFileUrl);

                if (!String.IsNullOrEmpty(hlsManifestFileContent))
                    links.AddRange(this.GetLinksFromM3U8(hlsManifestFileContent, videoInfo.SourceUrl));

                videoInfo.Links = links.ToArray();
                return true;
            }

            JToken jsonDashManifestUrl = playerResponse["streamingData"]["dashManifestUrl"];
            string dashManifestFileUrl = jsonDashManifestUrl != null ? jsonDashManifestUrl.Value<string>() : null;
            if (!String.IsNullOrEmpty(dashManifestFileUrl))
            {
                // This is the DASH manifest file.
                Match encryptedSignatureMatch = this._dashManifestEncryptedSignatureRegex.Match(dashManifestFileUrl);
                if (encryptedSignatureMatch.Success)
                {
                    // The decrypted signature needs the player script path found earlier on the
                    // page.
                    string signature = YouTubeSignatureDecipher.DecryptFromWebSide(encryptedSignatureMatch.Groups[1].Value, html5PlayerPath, videoInfo.SourceUrl);
                    dashManifestFileUrl = dashManifestFileUrl.Replace(encryptedSignatureMatch.Value, "/signature/" + signature);
                }

                string dashManifestFileContent = HttpClientEx.GetString(dashManifestFileUrl);

                if (!String.IsNullOrEmpty(dashManifestFileContent))
                    links.AddRange(this.GetLinksFromDashManifest(dashManifestFileContent, videoInfo.SourceUrl));
            }

            var sourceUrl = videoInfo.SourceUrl;

            JToken formats = playerResponse["streamingData"]["formats"];
            if (formats != null)
            {
                foreach (JToken format in formats)
                {
                    // ParseFmtObject may return null for an entry, which is skipped.
                    MediaLink link = this.ParseFmtObject(format, sourceUrl);
                    if (link == null)
                        continue;
                    link.SourceUrl = sourceUrl;
                    DecipherSignature(link, html5PlayerPath);
                    links.Add(link);
                }
            }

            JToken adaptiveFormats = playerResponse["streamingData"]["adaptiveFormats"];
            if (adaptiveFormats != null)
            {
                foreach (JToken adaptiveFmt in adaptiveFormats)
                {
                    MediaLink link = this.ParseFmtObject(adaptiveFmt, sourceUrl);
                    if (link == null)
                        continue;
                    link.SourceUrl = sourceUrl;
                    DecipherSignature(link, html5PlayerPath);
                    // Flags the shared itag entry as adaptive for all videos.
                    if (link.HasItag)
                        Itags[link.Itag].IsAdaptive = true;

                    link.IsFromAdaptiveMap = true;
                    links.Add(link);
                }
            }

            JToken captions = playerResponse["captions"];
            // Captions are optional; without them no subtitles are added.
            JToken captionTracks = captions != null ? captions["playerCaptionsTracklistRenderer"]["captionTracks"] : null;
            if (captionTracks != null)
            {
                foreach (JToken caption in captionTracks)
                {
                    videoInfo.Subtitles.Add(new Subtitle(caption["baseUrl"].Value<string>(), caption["languageCode"].Value<string>())
                    {
                        LanguageName = caption["name"]["simpleText"].Value<string>()
                    });
                }
            }

            // Returning false with no links lets HandleSingleVideo try page-source parsing next.
            if (links.Count <= 0)
                return false;

            videoInfo.Links = links.ToArray();
            return true;
        }
    }
}
