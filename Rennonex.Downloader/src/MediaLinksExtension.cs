/*
 * Static extension methods pick one video or audio link from an array of media links. Each method
 * keeps only links of one kind, casts them, sorts them by quality from highest down, and then
 * takes the first link that meets a condition. The video methods return the best link at or below
 * the requested quality, or null if there is none. The audio methods fall back through looser
 * rules and throw InvalidOperationException when nothing fits.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rennonex.Downloader
{
    public static class MediaLinksExtension
    {
        internal static VideoLink GetVideoLink(this IMediaLink[] links, VideoStreamType streamType, VideoQuality videoQuality)
        {
            // Sorting first makes FirstOrDefault return the highest-quality link of the given
            // stream type that does not exceed the cap. Callers must handle null.
            return links
                .Where(l => l.IsVideoLink)
                .Cast<VideoLink>()
                .OrderByDescending(l => l.VideoStreamQuality)
                .FirstOrDefault(link => link.StreamType == streamType && link.VideoStreamQuality <= videoQuality);
        }

        internal static VideoLink GetVideoLink(this IMediaLink[] links, VideoQuality videoQuality)
        {
            return links
                .Where(l => l.IsVideoLink)
                .Cast<VideoLink>()
                .OrderByDescending(l => l.VideoStreamQuality)
                .FirstOrDefault(link => link.VideoStreamQuality <= videoQuality);
        }

        /// <summary>
        /// Stream types are tried in the order given, so an earlier type wins over a better-quality
        /// link of a later type. Non-adaptive links are tried first, then any link of those types,
        /// then the best audio link of any type.
        /// </summary>
        internal static AudioLink GetAudioLink(this IMediaLink[] links, AudioQuality preferredQuality, IEnumerable<AudioStreamType> preferredStreamTypes)
        {
            var audioLinks = links
                .Where(l => l.IsAudioLink)
                .Cast<AudioLink>()
                .OrderByDescending(l => l.AudioStreamQuality)
                .ToList();

            // The list is built once here because both loops and the error message enumerate it
            // again.
            var preferredStreams = preferredStreamTypes.ToList();

            //Non-adaptive link of the stream type
            foreach (AudioStreamType preferredStreamType in preferredStreams)
            {
                AudioLink bestMatchingAudioLink = audioLinks
                    .Where(l => !l.IsFromAdaptiveMap)
                    .FirstOrDefault(l => l.StreamType == preferredStreamType);

                if (bestMatchingAudioLink != null)
                    return bestMatchingAudioLink;
            }

            //Any link of the stream type
            foreach (AudioStreamType preferredStreamType in preferredStreams)
            {
                AudioLink bestMatchingAudioLink = audioLinks.FirstOrDefault(l => l.StreamType == preferredStreamType);

                if (bestMatchingAudioLink != null)
                    return bestMatchingAudioLink;
            }

            //Best quality audio link of any stream type
            AudioLink bestMatchingQualityAudioLink = audioLinks.FirstOrDefault();

            if (bestMatchingQualityAudioLink != null)
                return bestMatchingQualityAudioLink;

            // Reached only when there are no audio links at all, because the previous step accepts
            // any link.
            throw new System.InvalidOperationException("Could not get audio link of provided stream types " + string.Join(",", preferredStreams));
        }

        internal static AudioLink GetAudioLink(this IMediaLink[] links, AudioQuality preferredQuality)
        {
            var audioLinks = links
                .Where(l => l.IsAudioLink)
                .Cast<AudioLink>()
                .OrderByDescending(l => l.AudioStreamQuality)
                .ToList();

            // A non-adaptive link within the cap wins even if an adaptive one has higher quality.
            AudioLink qualityAudioLink = audioLinks.Where(l => !l.IsFromAdaptiveMap).FirstOrDefault(l => l.AudioStreamQuality <= preferredQuality);

            if (qualityAudioLink == null)
            {
                qualityAudioLink = audioLinks.FirstOrDefault(l => l.AudioStreamQuality <= preferredQuality);
            }

            if (qualityAudioLink != null)
                return qualityAudioLink;

            // Thrown when there are no audio links or every one exceeds preferredQuality.
            throw new System.InvalidOperationException("Could not get audio link with provided quality.");
        }
    }
}
