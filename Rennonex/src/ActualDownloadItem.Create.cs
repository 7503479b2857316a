using System.Collections.Generic;
using System.IO;
using Rennonex.Converter;
using Rennonex.Downloader;

namespace Rennonex
{
    public partial class ActualDownloadItem
    {
        public ActualDownloadItem()
        {
            Subtitles = new List<Subtitle>();
        }

        /// <summary>
        /// A new download of one link of the media into fileName, converted afterwards when a
        /// profile is given.
        /// </summary>
        public ActualDownloadItem(MediaInfo mediaInfo, MediaLink mediaLink, string fileName, ConversionProfile conversionProfile) : this()
        {
            MediaInfo = mediaInfo;
            MediaLink = mediaLink;
            FileName = fileName;
            ConversionProfile = conversionProfile;
            Name = Path.GetFileNameWithoutExtension(fileName);
            Duration = mediaInfo.Duration;
        }

        /// <summary>
        /// A restored download; its media info keeps only what was saved.
        /// </summary>
        public ActualDownloadItem(DataObject dataObject) : base(dataObject)
        {
            FileName = dataObject.DownloadFileName;
            MediaLink = dataObject.MediaLink;
            Subtitles = dataObject.Subtitles;
            MediaInfo = new VideoInfo { Title = dataObject.MediaTitle, SourceUrl = dataObject.SourceUrl, Duration = dataObject.MediaDuration };
        }

        /// <summary>
        /// Converts a file already on disk into outputFileName; the conversion starts at once.
        /// </summary>
        public ActualDownloadItem(string inputFileName, LocalFileMediaInfo fileMediaInfo, string outputFileName) : this()
        {
            MediaInfo = fileMediaInfo;
            FileName = inputFileName;
            Name = Path.GetFileNameWithoutExtension(outputFileName);
            Duration = fileMediaInfo.Duration;
            Size = (long)fileMediaInfo.Size;
            FrameSize = fileMediaInfo.FrameDimension;
            ConversionProfile = CreateConversionProfile(Path.GetExtension(outputFileName).TrimStart('.'));
            ConversionProfile.InputFileName = inputFileName;
            ConversionProfile.OutputFileName = outputFileName;
            ConversionProfile.DeleteInputFile = false;
            State = DownloadState.Converting;

            ConversionTask = new FfmpegWrapper();
            ConversionTask.ProgressChanged += OnConversionProgress;
            ConversionTask.ConversionCompleted += OnConversionCompleted;
            ConversionTask.Convert(inputFileName, ConversionProfile);
        }

        /// <summary>
        /// The conversion into the named format (MP3, AAC, MP4, WEBM or FLV).
        /// </summary>
        internal static ConversionProfile CreateConversionProfile(string formatName)
        {
            switch (formatName.ToUpperInvariant())
            {
                case "MP3": return new Mp3ConversionProfile();
                case "AAC": return new AacConversionProfile();
                case "MP4": return new Mp4ConversionProfile();
                case "WEBM": return new WebmConversionProfile();
                case "FLV": return new FlvConversionProfile();
                default: throw new System.NotSupportedException(formatName);
            }
        }
    }
}
