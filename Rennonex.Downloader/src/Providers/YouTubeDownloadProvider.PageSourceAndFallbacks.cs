/*
 * Builds a single video's title, description, thumbnails and media links in three independent
 * ways, each ending with the links stored in VideoInfo.Links. The page-source path pulls fields
 * straight out of a watch page's text; a live page with an HLS manifest stops there, and otherwise
 * links from a DASH manifest, the adaptive format list and the stream map are added to one list.
 * The embed fallback reads the player script path and an sts value from the embed page, queries
 * get_video_info, and hands the decoded player_response to HandleSingleVideoFromPlayerConfig. The
 * web fallback asks an external player endpoint with a generated token and maps its
 * adaptiveFormats to links through the Itags table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using Rennonex.Common;
using Rennonex.Downloader.SereneUtils;

namespace Rennonex.Downloader.Providers
{
	public partial class YouTubeDownloadProvider : DownloadProvider
	{
		#region Methods

		/// <summary>
		/// Fills videoInfo in place and returns true when any link was gathered, false when none; a
		/// live HLS page returns true even if the manifest yields no links.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool HandleSingleVideoFromPageSource(string pageData, ref VideoInfo videoInfo)
		{
			string html5PlayerPath;

			videoInfo.Title = GetMediaTitle(pageData);

			string durationText = pageData.GetValue("length_seconds", "\",\"");

			if (!string.IsNullOrEmpty(durationText))
			{
				// A value such as "3:25" gives 3 * 60 + 25 = 205 seconds.
				Match durationMatch = Regex.Match(durationText, "(?<minutes>\\d+):(?<seconds>\\d+)");

				int minutes = durationMatch.Groups["minutes"]
					.Value
					.ToInt32();

				int seconds = durationMatch.Groups["seconds"]
					.Value
					.ToInt32();

				// A plain count of seconds has no minutes:seconds form and is taken as it is.
				videoInfo.Duration = durationMatch.Success ? minutes * 60 + seconds : durationText.ToInt32();
			}

			videoInfo.Description = UnescapeHtmlEntities(pageData.GetValue("description", "\",\""));

			Match thumbnails = _thumbnailsRegex.Match(pageData);

			if (thumbnails.Success)
			{
				// The thumbnail JSON sits in the page with escaped quotes, so they are unescaped
				// before parsing; protocol-relative URLs such as "//host/x.jpg" get "https:" put
				// in front.
				foreach (JToken thumbnail in JObject.Parse(thumbnails.Value.Replace("\\\"", "\"")).SelectToken("thumbnails"))
				{
					string url = thumbnail["url"].Value<string>().Replace("\\u0026", "&");

					if (!url.StartsWith("http"))
						url = "https:" + url;

					videoInfo.Thumbnails.Add(new Thumbnail(url, thumbnail["width"].Value<int>(), thumbnail["height"].Value<int>()));
				}
			}

			List<MediaLink> links = new List<MediaLink>();

			string hlsManifestUrl = pageData.GetValue("hlsManifestUrl", "\\\"");

			// Only a manifest on a page that also mentions isLiveContent counts as live; that path
			// skips the DASH, adaptive and stream map sources entirely.
			if (!string.IsNullOrEmpty(hlsManifestUrl) && pageData.Contains("isLiveContent"))
			{
				hlsManifestUrl = hlsManifestUrl.Replace(@"\/", "/");

				string hls = HttpClientEx.GetString(hlsManifestUrl, constants.strings.index_html, null, null);

				if (!string.IsNullOrEmpty(hls))
					links.AddRange(GetLinksFromM3U8(hls, videoInfo.SourceUrl));

				videoInfo.Links = links.ToArray();

				return true;
			}

			// The player script path is needed to decipher encrypted signatures; the css asset is
			// tried when no js asset is found.
			html5PlayerPath = pageData.GetValue("assets.js", "\"")
				?? pageData.GetValue("assets.css", "\"");

			Match matchDash = Regex.Match(pageData, "\"dashmpd\":\\s*\"(.+?)\"");

			string dashManifestUrl = matchDash.Success ? matchDash.Groups[1].ToString() : null;

			if (!string.IsNullOrEmpty(dashManifestUrl))
			{
				dashManifestUrl = dashManifestUrl.Replace(@"\/", "/");

				Match encryptedSignatureMatch = _dashManifestEncryptedSignatureRegex.Match(dashManifestUrl);

				// The encrypted signature segment of the manifest URL is swapped for a /signature/
				// segment holding the deciphered value before the manifest is fetched.
				if (encryptedSignatureMatch.Success)
				{
					string signature = YouTubeSignatureDecipher.DecryptFromWebSide(encryptedSignatureMatch.Groups[1].ToString(),
						html5PlayerPath, videoInfo.SourceUrl);

					dashManifestUrl = dashManifestUrl.Replace(encryptedSignatureMatch.ToString(), $@"/signature/{signature}");
				}

				string dashManifest = HttpClientEx.GetString(dashManifestUrl, constants.strings.index_html, null, null);

				if (!string.IsNullOrEmpty(dashManifest))
					links.AddRange(GetLinksFromDashManifest(dashManifest, videoInfo.SourceUrl));
			}

			string adaptiveFmts = pageData.JustAfter("\"adaptive_fmts\":\"", "\"");

			if (!string.IsNullOrEmpty(adaptiveFmts))
			{
				// The format list is percent-encoded as a whole, so it is unescaped before
				// splitting. The escaped ampersands then become plain ones and the entries are
				// split on commas.
				adaptiveFmts = Uri.UnescapeDataString(adaptiveFmts);
				List<string> adaptiveEntries = Regex.Replace(adaptiveFmts, @"\\u0026", "&")
					.Split(',')
					.ToList();

				string url = videoInfo.SourceUrl;

				// CreateMediaLink yields null for entries it cannot turn into a link, and those
				// are dropped.
				links.AddRange(adaptiveEntries.Select(s => CreateMediaLink(s, html5PlayerPath, url))
					.Where(l => l != null));
			}

			string streamMap = pageData.GetValue("url_encoded_fmt_stream_map", "\"");

			if (!string.IsNullOrEmpty(streamMap))
			{
				// Unlike the adaptive list, these entries are split first and each one is
				// unescaped on its own.
				List<string> streamMapEntries = streamMap
					.Split(',')
					.Select(s => Uri.UnescapeDataString(s))
					.ToList();

				string url = videoInfo.SourceUrl;

				links.AddRange(streamMapEntries.Select(s => CreateMediaLink(s, html5PlayerPath, url))
					.Where(l => l != null));
			}

			// Links from all sources are kept together in the order they were found, with no
			// removal of duplicates.
			if (links.Count > 0)
			{
				videoInfo.Links = links.ToArray();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the video through get_video_info, throwing ProviderException for a bad id, an
		/// empty response or a result with no links, and VideoServerException when the server
		/// reports failure.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private VideoInfo HandleSingleVideoFallback(string url, VideoInfo videoInfo)
		{
			string id = GetVideoId(url);
			string embedPageResponse = null;

			if (string.IsNullOrEmpty(id))
				throw new ProviderException("The link is not valid.",
					url,
					videoInfo);

			embedPageResponse = HttpClientEx.GetString($"https://www.youtube.com/embed/{id}",
				constants.strings.index_html, null, null);

			string html5PlayerPath = embedPageResponse.GetValue("assets.js", "\"")
				?? embedPageResponse.GetValue("assets.css", "\"");

			// The first capture group becomes sts; if the pattern does not match, an empty value
			// is sent.
			string sts = Regex.Match(embedPageResponse,
				@".+rc\(.(.*?).\);yt.setConfig.*?", RegexOptions.Singleline)
				.Groups[1].Value;

			string videoInfoResponse = HttpClientEx.GetString(
				string.Format("https://www.youtube.com/get_video_info?video_id={0}&eurl={1}&sts={2}",
					id,
					HttpUtility.UrlEncode("https://www.youtube.com/watch?v=" + id),
					sts),
				constants.strings.index_html, null, null);

			if (string.IsNullOrEmpty(videoInfoResponse))
				throw new ProviderException("The link is not valid.",
					videoInfo.SourceUrl,
					videoInfo);

			// The reason is form-encoded, so after decoding, '+' characters are turned back into
			// spaces.
			if (videoInfoResponse.GetValue("status", "&") == "fail")
				throw new VideoServerException(MediaLink.Decode(videoInfoResponse.JustAfter("reason=", "&"))
					.Trim()
					.Replace('+', ' '),
					videoInfo.SourceUrl,
					videoInfo);

			string playerResponse = videoInfoResponse.JustAfter("player_response=", "&");

			if (!string.IsNullOrEmpty(playerResponse))
				playerResponse = Uri.UnescapeDataString(playerResponse);

			// An empty page string is passed, so only the player response and player script path
			// supply data.
			HandleSingleVideoFromPlayerConfig(string.Empty, ref videoInfo, playerResponse, html5PlayerPath);

			if (videoInfo.Links.Length == 0)
				throw new ProviderException("The link given does not seems to be valid.",
					videoInfo.SourceUrl,
					videoInfo);

			return videoInfo;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private VideoInfo HandleSingleVideoWebFallback(string url)
		{
			// The video URL is escaped so that its own query string stays inside the url
			// parameter.
			string response = HttpClientEx.GetString(string.Format("https://api.example/player?url={0}&token={1}", Uri.EscapeDataString(url), Authorization.GenerateToken()),
				constants.strings.index_html, null, null);

			if (string.IsNullOrEmpty(response))
				throw new ProviderException("Invalid JSON at the output (no JSON could be parsed)", url);

			JObject root = JObject.Parse(response);

			VideoInfo videoInfo = new VideoInfo(true);

			// Any error key in the reply becomes a VideoServerException carrying its text.
			if (root.SelectToken("error") != null)
			{
				throw new VideoServerException(root["error"].ToString(), url);
			}

			videoInfo.Title = root.SelectToken("videoDetails.title").ToString();
			videoInfo.SourceUrl = url;
			videoInfo.Description = root["videoDetails"]?["shortDescription"]?.Value<string>();

			List<MediaLink> links = new List<MediaLink>(root.SelectToken("streamingData.adaptiveFormats").Children().Count());

			foreach (JToken format in root.SelectToken("streamingData.adaptiveFormats").Children())
			{
				string streamUrl = format["url"].ToString();
				int itagNumber = format["itag"].ToObject<int>();
				// Expiry and size come from the stream URL query; for "...&clen=1048576&..." the
				// size is 1048576, and a missing clen gives 0.
				long streamExpiration = Regex.Match(streamUrl, @"[?&;]expiry=([^&;]+)", RegexOptions.Singleline).Groups[1].Value.ToInt64();
				string streamSizeString = Regex.Match(streamUrl, @"[?&]clen=([^&;]+)", RegexOptions.Singleline).Groups[1].Value;
				long streamSize = string.IsNullOrEmpty(streamSizeString) ? 0 : streamSizeString.ToInt64();
				bool isLive = format["isLive"].Value<bool>();

				// A live format uses its HLS manifest instead, takes the itag from a "/itag/NNN/"
				// path segment, and has no known size; without a manifest URL it is skipped.
				if (isLive)
				{
					streamUrl = format["hlsManifestUrl"].Value<string>();

					if (string.IsNullOrEmpty(streamUrl))
						continue;

					itagNumber = Regex.Match(streamUrl, @"/itag/(\d+)").Groups[1].Value.ToInt32();
					streamSize = 0;
				}

				// Formats whose itag has no entry in Itags are left out.
				if (!Itags.ContainsKey(itagNumber))
					continue;

				Itag itag = Itags[itagNumber];

				// Every itag that is not a VideoItag is treated as audio.
				if (itag is VideoItag)
				{
					VideoLink link = new VideoLink(streamUrl, ((VideoItag)itag).Quality, itag.AsVideoTag.StreamType, streamExpiration.ToDateTime(), streamSize)
					{
						IsDash = ((VideoItag)itag).IsDash,
						IsLive = isLive
					};

					links.Add(link);
				}
				else
				{
					AudioLink link = new AudioLink(streamUrl, itag.AsAudioTag.Quality, itag.AsAudioTag.StreamType, streamExpiration.ToDateTime(), streamSize);

					links.Add(link);
				}
			}

			// Only the first thumbnail is kept, and its width and height are recorded as 0.
			string thumbnail = root.SelectToken("playerConfig.thumbnails[0].url")?.Value<string>();

			if (!string.IsNullOrEmpty(thumbnail))
				videoInfo.Thumbnails.Add(new Thumbnail(thumbnail, 0, 0));

			videoInfo.Links = links.ToArray();

			return videoInfo;
		}

		#endregion
	}
}
