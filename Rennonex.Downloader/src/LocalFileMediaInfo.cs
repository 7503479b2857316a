namespace Rennonex.Downloader
{
    /// <summary>
    /// Describes a file already on disk; Size, Format and FrameDimension are plain fields filled by
    /// the caller.
    /// </summary>
    public class LocalFileMediaInfo : MediaInfo
    {
        public ulong Size;
        public string Format;
        public string FrameDimension;

        public override MediaType MediaType
        {
            get
            {
                return MediaType.LocalFile;
            }
        }
    }
}
