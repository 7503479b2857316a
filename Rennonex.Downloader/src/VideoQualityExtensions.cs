/*
 * Maps a VideoQuality value to the height declared by FrameSizeAttribute on its enum member.
 */
using System.Linq;

namespace Rennonex.Downloader;

public static class VideoQualityExtensions
{
    public static int GetFrameHeight(this VideoQuality videoQuality)
    {
        // A value with no named member, such as a cast integer, makes GetMember return empty and
        // [0] throw.
        var attrs = typeof(VideoQuality)
            .GetMember(videoQuality.ToString())[0]
            .GetCustomAttributes(typeof(FrameSizeAttribute), false).ToList();
        // A member without the attribute makes attrs[0] throw; a member marked FrameSize(720)
        // returns 720.
        return ((FrameSizeAttribute)attrs[0]).Height;
    }
}
