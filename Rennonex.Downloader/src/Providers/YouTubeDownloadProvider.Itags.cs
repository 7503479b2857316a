/*
 * Builds a fixed lookup table, inside the provider's static constructor, that maps numeric itag
 * keys to descriptions of the stream each key stands for. Video entries record container type,
 * quality level, frame size, codec and flags for DASH, live, 3D or ignored streams. Audio entries
 * record container type, bitrate level and codec. The table is built once, before the class is
 * first used, and nothing in this code changes it afterwards, so callers need no setup step before
 * reading it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rennonex.Common;
using Rennonex.Debug;
using Rennonex.Downloader.SereneUtils;

namespace Rennonex.Downloader.Providers {
	public partial class YouTubeDownloadProvider : DownloadProvider {
		/// <summary>
		/// The runtime runs a static constructor at most once, before the first instance is created
		/// or any static member is referenced, so every reader sees the complete table. An
		/// exception thrown here surfaces as a TypeInitializationException and leaves the type
		/// unusable for the rest of the application domain. One example is the ArgumentException
		/// that Dictionary.Add raises for a repeated key, so each new entry needs a key not already
		/// listed.
		/// </summary>
		static YouTubeDownloadProvider() {
			// Each initializer entry calls Add with an itag number and either a VideoItag or an
			// AudioItag. For example, key 22 yields an Mp4 VideoItag at 720p, 1280 by 720, with no
			// DASH flag, while key 140 yields an M4A AudioItag at 128 kbps using AAC. Some entries
			// leave properties out: Width on 151, 308 and 315, both sizes on 138, and Quality on
			// 325 and 328. Those properties keep their type defaults. Keys not listed have no
			// entry, so an indexer lookup throws KeyNotFoundException, while TryGetValue returns
			// false.
			Itags = new Dictionary<int, Itag>
				{
					{5, new VideoItag {StreamType = VideoStreamType.Flv, Quality = VideoQuality._240p, Width = 400, Height = 240}},
					{6, new VideoItag {StreamType = VideoStreamType.Flv, Quality = VideoQuality._270p, Width = 450, Height = 270}},
					{17, new VideoItag {StreamType = VideoStreamType.ThreeGp, Quality = VideoQuality._144p, Width = 176, Height = 144}},
					{18, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._360p, Width = 640, Height = 360}},
					{22, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p, Width = 1280, Height = 720}},
					{34, new VideoItag {StreamType = VideoStreamType.Flv, Quality = VideoQuality._360p, Width = 640, Height = 360}},
					{35, new VideoItag {StreamType = VideoStreamType.Flv, Quality = VideoQuality._480p, Width = 854, Height = 480}},
					{36, new VideoItag {StreamType = VideoStreamType.ThreeGp, Quality = VideoQuality._240p, Width = 320, Height = 240}},
					{37, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p, Width = 1920, Height = 1080}},
					{ 38, new VideoItag { StreamType = VideoStreamType.Mp4, Quality = VideoQuality._3072p, Width = 4096, Height = 3072 } },
					{43, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._360p, Width = 640, Height = 360}},
					{44, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480}},
					{45, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._720p, Width = 1280, Height = 720}},
					{46, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1080p, Width = 1920, Height = 1080}},
					{59, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._480p, Width = 854, Height = 480, Codec = "none"}},
					{78, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._360p, Width = 640, Height = 360}},
					{82, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._360p, Width = 640, Height = 360, Is3D = true}},
					{83, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._480p, Width = 854, Height = 480, Is3D = true}},
					{84, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p, Width = 1280, Height = 720, Is3D = true}},
					{85, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, Is3D = true}},
					{91, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._144p, Width = 256, Height = 144, IsLive = true}},
					{92, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._240p, Width = 426, Height = 240, IsLive = true}},
					{93, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._360p, Width = 640, Height = 360, IsLive = true}},
					{94, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._480p, Width = 854, Height = 480, IsLive = true}},
					{95, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p, Width = 1280, Height = 720, IsLive = true}},
					{96, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, IsLive = true}},
					{100, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._360p, Width = 640, Height = 360, Is3D = true}},
					{101, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, Is3D = true}},
					{102, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._720p, Width = 1280, Height = 720, Is3D = true}},
					{132, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._240p, Width = 426, Height = 240, IsLive = true}},

					{133, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._240p, Width = 426, Height = 240, IsDash = true}},
					{134, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._360p, Width = 640, Height = 360, IsDash = true}},
					{135, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true}},
					{136, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p, Width = 1280, Height = 720, IsDash = true}},
					{137, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, IsDash = true}},
					{138, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._2160p, IsDash = true}},
					{139, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._48kbps, Codec = "AAC"}},
					{140, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._128kbps, Codec = "AAC"}},
					{141, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._256kbps, Codec = "AAC"}},
					{151, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._72p, Height = 72, IsLive = true}},
					{160, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._144p, Width = 256, Height = 144, IsDash = true}},
					{167, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._360p, Width = 640, Height = 360, IsDash = true, Codec = "VP8"}},
					{168, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true, Codec = "VP8"}},
					{169, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._720p, Width = 1280, Height = 720, IsDash = true, Codec = "VP8"}},
					{170, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, IsDash = true, Codec = "VP8"}},
					{171, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._128kbps}},
					{172, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._256kbps}},
					{212, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true, Codec = "H.264"}},
					{218, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true, Codec = "VP8"}},
					{219, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true, Codec = "VP8"}},
					{242, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._240p, Width = 426, Height = 240, IsDash = true}},
					{243, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._360p, Width = 640, Height = 360, IsDash = true}},
					{244, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true}},
					{245, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true}},
					{246, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true}},
					{247, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._720p, Width = 1280, Height = 720, IsDash = true}},
					{248, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, IsDash = true}},
					{249, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._50kbps, Codec = "VP8"}},
					{250, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._70kbps, Codec = "VP8"}},
					{251, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._160kbps, Codec = "VP8"}},
					{256, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._192kbps, Codec = "AAC"}},
					{258, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._384kbps, Codec = "AAC"}},
					{264, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1440p, Width = 2560, Height = 1440, IsDash = true}},
					{266, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._2160p, Width = 3840, Height = 2160, IsDash = true, Codec = "H.264"}},
					{271, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1440p, Width = 2560, Height = 1440, IsDash = true}},
					{272, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._2160p, Width = 3840, Height = 2160, IsDash = true}},
					{278, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._144p, Width = 256, Height = 144, IsDash = true, Codec = "VP9"}},
					{298, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p60fps, Width = 1280, Height = 720, IsDash = true, Codec = "H.264"}},
					{299, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p60fps, Width = 1920, Height = 1080, IsDash = true, Codec = "H.264"}},
					{300, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p, Width = 1280, Height = 720, IsLive = true}},
					{301, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, IsLive = true}},
					{302, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._720p60fps, Width = 1280, Height = 720, IsDash = true, Codec = "VP9"}},
					{303, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1080p60fps, Width = 1920, Height = 1080, IsDash = true, Codec = "VP9"}},
					{308, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1440p60fps, Height = 1440, IsDash = true, Codec = "VP9"}},
					{313, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._2160p, Width = 3840, Height = 2160, IsDash = true, Codec = "VP9"}},
					{315, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._2160p60fps, Height = 2160, IsDash = true, Codec = "VP9"}},
					{325, new AudioItag {StreamType = AudioStreamType.M4A, Codec = "DTSE"}},
					{327, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._256kbps, Codec = "AAC"}},
					{328, new AudioItag {StreamType = AudioStreamType.M4A, Codec = "EAC3"}},

					{330, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._144p60fps, Width = 256, Height = 144, IsDash = true, Codec = "VP9"}},
					{331, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._240p60fps, Width = 426, Height = 240, IsDash = true, Codec = "VP9"}},
					{332, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._360p60fps, Width = 640, Height = 360, IsDash = true, Codec = "VP9"}},
					{333, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._480p60fps, Width = 854, Height = 480, IsDash = true, Codec = "VP9"}},
					{334, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._720p60fps, Width = 1280, Height = 720, IsDash = true, Codec = "VP9"}},
					{335, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1080p60fps, Width = 1920, Height = 1080, IsDash = true, Codec = "VP9"}},
					{336, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._1440p60fps, Width = 2560, Height = 1440, IsDash = true, Codec = "VP9"}},
					{337, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._2160p60fps, Width = 3840, Height = 2160, IsDash = true, Codec = "VP9"}},
					{338, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._320kbps, Codec = "VP8"}},
					{339, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality._256kbps, Codec = "Opus"}},
					{394, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._144p, Width = 256, Height = 144, IsDash = true, Codec = "AV1", Ignore = true,}},
					{395, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._240p, Width = 426, Height = 240, IsDash = true, Codec = "AV1", Ignore = true,}},
					{396, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._360p, Width = 640, Height = 360, IsDash = true, Codec = "AV1", Ignore = true,}},
					{397, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._480p, Width = 854, Height = 480, IsDash = true, Codec = "AV1", Ignore = true,}},
					{398, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._720p, Width = 1280, Height = 720, IsDash = true, Codec = "AV1", Ignore = true,}},
					{399, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1080p, Width = 1920, Height = 1080, IsDash = true, Codec = "AV1", Ignore = true,}},
					{400, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._1440p, Width = 2560, Height = 1440, IsDash = true, Codec = "AV1", Ignore = true,}},
					{401, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._2160p, Width = 3840, Height = 2160, IsDash = true, Codec = "AV1", Ignore = true,}},

					{597, new VideoItag {StreamType = VideoStreamType.Mp4, Quality = VideoQuality._144p, Width = 256, Height = 144, IsDash = true, Codec = "H.264"}},
					{598, new VideoItag {StreamType = VideoStreamType.WebM, Quality = VideoQuality._144p, Width = 256, Height = 144, IsDash = true, Codec = "VP9"}},
					{599, new AudioItag {StreamType = AudioStreamType.M4A, Quality = AudioQuality._32kbps, Codec = "AAC"}},
					{600, new AudioItag {StreamType = AudioStreamType.WebM, Quality = AudioQuality.Unknown, Codec = "VP8"}},
				};
		}
	}
}
