/*
 * Looks up which audio stream types suit a given video stream type by returning the static
 * preference list of the matching conversion profile, and throws for any type without a case.
 */
using System;
using System.Collections.Generic;
using Rennonex.Downloader;

namespace Rennonex
{
    public static class VideoStreamTypeExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IEnumerable<AudioStreamType> GetPreferredAudioStreamTypes(this VideoStreamType videoStreamType)
        {
            // A new VideoStreamType value needs its own case here, or this method will throw for
            // it.
            switch (videoStreamType)
            {
                case VideoStreamType.Mp4:
                    return Converter.Mp4ConversionProfile.PreferredAudioStreamTypesStatic;
                case VideoStreamType.WebM:
                    return Converter.WebmConversionProfile.PreferredAudioStreamTypesStatic;
                case VideoStreamType.Flv:
                    return Converter.FlvConversionProfile.PreferredAudioStreamTypesStatic;
                case VideoStreamType.Aac:
                    return Converter.AacConversionProfile.PreferredAudioStreamTypesStatic;
                // This also catches integers cast to VideoStreamType that match no defined member.
                default:
                    throw new System.NotSupportedException(LocalizationHandler.NotYetImplementedErrorString);
            }
        }
    }
}
