namespace Rennonex.Downloader
{
    /// <summary>
    /// One entry of YouTube's format-code table.
    /// </summary>
    public abstract class Itag
    {
        public int Width;
        public int Height;
        public string Codec;
        public bool Ignore;
        public bool IsAdaptive;

        public abstract bool IsVideoTag { get; }
        public abstract VideoItag AsVideoTag { get; }
        public abstract AudioItag AsAudioTag { get; }
    }

    public class VideoItag : Itag
    {
        public VideoQuality Quality;
        public VideoStreamType StreamType;
        public bool IsDash;
        public bool IsLive;
        public bool Is3D;

        /// <summary>
        /// AsAudioTag is null here rather than throwing, so callers test IsVideoTag or check for
        /// null.
        /// </summary>
        public override bool IsVideoTag => true;
        public override VideoItag AsVideoTag => this;
        public override AudioItag AsAudioTag => null;
    }
}
