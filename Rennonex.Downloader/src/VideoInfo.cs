/*
 * Describes a video as a MediaInfo that reports MediaType.Video, adds a subtitle list that starts
 * empty, and shows the inherited Title as its text.
 */
using System.Collections.Generic;

namespace Rennonex.Downloader
{
	public class VideoInfo : MediaInfo
	{
		private List<Subtitle> subtitles;

		public override MediaType MediaType => MediaType.Video;

		public VideoInfo() : this(false)
		{
		}

		public VideoInfo(bool fromWebSide) : base(fromWebSide)
		{
			subtitles = new List<Subtitle>();
		}

		public List<Subtitle> Subtitles
		{
			get
			{
				return subtitles;
			}
			set
			{
				subtitles = value;
			}
		}

		public override string ToString()
		{
			return base.Title;
		}
	}
}
