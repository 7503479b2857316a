namespace Rennonex.Downloader
{
    // Ascending order: links are compared and sorted by quality.
    public enum VideoQuality
    {
        /// <summary>
        /// The integer values are saved in VideoLink JSON, so adding a member shifts every later
        /// value in saved data. Within one frame size, 60fps sorts after the plain entry.
        /// </summary>
        [FrameSize(72)] _72p,
        [FrameSize(144)] _144p,
        [FrameSize(144)] _144p60fps,
        [FrameSize(240)] _240p,
        [FrameSize(240)] _240p60fps,
        [FrameSize(270)] _270p,
        [FrameSize(360)] _360p,
        [FrameSize(360)] _360p60fps,
        [FrameSize(480)] _480p,
        [FrameSize(480)] _480p60fps,
        [FrameSize(720)] _720p,
        [FrameSize(720)] _720p60fps,
        [FrameSize(1080)] _1080p,
        [FrameSize(1080)] _1080p60fps,
        [FrameSize(1440)] _1440p,
        [FrameSize(1440)] _1440p60fps,
        [FrameSize(2160)] _2160p,
        [FrameSize(2160)] _2160p60fps,
        [FrameSize(3072)] _3072p,
        [FrameSize(4320)] _4320p,
        [FrameSize(4320)] _4320p60fps
    }

    public enum AudioQuality
    {
        /// <summary>
        /// 0 is the value ReadProperty falls back to for a missing number. The integers are saved,
        /// so the order must stay.
        /// </summary>
        Unknown,
        _32kbps,
        _48kbps,
        _50kbps,
        _70kbps,
        _128kbps,
        _160kbps,
        _192kbps,
        _256kbps,
        _320kbps,
        _384kbps
    }

    /// <summary>
    /// MediaFormat lowercases these names and special-cases only ThreeGp. The integers are saved in
    /// JSON.
    /// </summary>
    public enum VideoStreamType
    {
        Unknown,
        Mp4,
        WebM,
        Flv,
        ThreeGp,
        Aac
    }

    public enum AudioStreamType
    {
        Unknown,
        Mp4,
        M4A,
        WebM
    }

    public enum MediaType
    {
        Unknown,
        Video,
        Playlist,
        LocalFile
    }

    // Completed up to Converting are the settled states (PlaylistDownloadItem compares ranges).
    public enum DownloadState
    {
        /// <summary>
        /// Positions matter because ranges of this enum are compared.
        /// </summary>
        Queued,
        Starting,
        Downloading,
        Recording,
        Paused,
        Cancelling,
        Processing,
        Completed,
        Cancelled,
        Error,
        Merging,
        Converting,
        Skipped
    }

    public enum DownloadError
    {
        Unknown
    }

    public enum VideoOrPlaylistChoice
    {
        Video,
        Playlist
    }
}
