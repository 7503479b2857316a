/*
 * Audio-only Itag that holds a quality and stream type; its overrides let callers tell audio tags
 * from video ones and cast them through the base type.
 */
using System.Runtime.CompilerServices;
namespace Rennonex.Downloader
{
	public class AudioItag : Itag
	{
		public AudioQuality Quality;

		public AudioStreamType StreamType;

		public override bool IsVideoTag
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return false;
			}
		}

		public override VideoItag AsVideoTag
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Callers reading AsVideoTag on a base Itag must handle null when it is an audio
				// tag.
				return null;
			}
		}

		public override AudioItag AsAudioTag
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AudioItag()
		{
		}
	}
}
