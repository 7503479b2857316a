using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Rennonex.Common;
using Rennonex.Downloader.Providers;

namespace Rennonex.Downloader
{
    public interface IMediaLink
    {
        string Url { get; }
        long Length { get; }
        string SourceUrl { get; }
        bool IsLive { get; }
        bool IsVideoLink { get; }
        bool IsAudioLink { get; }
        string MediaFormat { get; }
        VideoLink ToVideoLink();
        void UpdateLink();
    }

    /// <summary>
    /// A downloadable stream of a video page. JSON: the type name is written first, so readers can
    /// create the link by name before it reads the rest.
    /// </summary>
    public abstract class MediaLink : IMediaLink, IJsonSerializable
    {
        public string Url { get; set; }
        public long Length { get; set; }
        public string SourceUrl { get; set; }
        /// <summary>
        /// Compared with local DateTime.Now. A loaded link with no date reads as MinValue, so it
        /// counts as expired and is looked up again.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public int Itag { get; set; }
        /// <summary>Encrypted signature; Signature holds the deciphered one.</summary>
        public string S { get; set; }
        public string Signature { get; set; }
        public bool IsLive { get; set; }
        public bool IsFromAdaptiveMap { get; set; }

        /// <summary>
        /// 0 means no itag, and reading falls back to 0 when the value is missing.
        /// </summary>
        public bool HasItag => Itag != 0;
        public bool IsVideoLink => this is VideoLink;
        public bool IsAudioLink => this is AudioLink;
        public abstract string MediaFormat { get; }

        protected MediaLink()
        {
        }

        protected MediaLink(string url, DateTime expirationDate, long length)
        {
            Url = url;
            ExpirationDate = expirationDate;
            Length = length;
        }

        public VideoLink ToVideoLink()
        {
            // This throws InvalidCastException for an AudioLink, so test IsVideoLink first.
            return (VideoLink)this;
        }

        public static string Decode(string value)
        {
            // Decodes %XX escapes but leaves '+' as it is.
            return Uri.UnescapeDataString(value);
        }

        /// <summary>
        /// Stream addresses expire: an expired link is looked up again on its video page and takes
        /// the new address of the stream with the same itag.
        /// </summary>
        public virtual void UpdateLink()
        {
            if (ExpirationDate > DateTime.Now)
                return;

            var provider = new YouTubeDownloadProvider();
            VideoInfo videoInfo = null;
            Exception error = null;
            // The handler is attached before the work starts, so the completion cannot be missed.
            provider.RunWorkerCompleted += (sender, args) =>
            {
                error = args.Error;
                // A cancelled run or a result that is not a VideoInfo leaves this null, which
                // leads to the ProviderException below.
                videoInfo = args.Error == null && !args.Cancelled ? args.Result as VideoInfo : null;
            };
            // Started from the thread pool so the completion is not posted to a waiting UI thread.
            ThreadPool.QueueUserWorkItem(_ => provider.ReceiveMediaInfo(SourceUrl, VideoOrPlaylistChoice.Video));
            // Blocks the calling thread until the provider signals.
            provider.WaitHandle.WaitOne();

            if (error != null)
                throw error;

            // Both the runtime type and the itag must match, so a video link never takes an audio
            // link's address.
            MediaLink link = videoInfo?.Links.OfType<MediaLink>().FirstOrDefault(l => l.GetType() == GetType() && l.Itag == Itag);
            if (link == null)
                throw new ProviderException("The stream is no longer offered.", SourceUrl, videoInfo);

            // Only these three are replaced. Length, S and the other fields keep their values.
            Url = link.Url;
            ExpirationDate = link.ExpirationDate;
            Signature = link.Signature;
        }

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // Unknown names go to Skip, which moves past their values. That includes "Type" if it
            // is still unread.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType == JsonToken.PropertyName)
                    ReadProperty((string)jsonTextReader.Value, jsonTextReader);
            }
        }

        protected virtual void ReadProperty(string name, JsonTextReader reader)
        {
            switch (name)
            {
                case "Url": Url = reader.ReadAsString(); break;
                case "SourceUrl": SourceUrl = reader.ReadAsString(); break;
                // Json.NET has no ReadAsInt64. Convert gives 0 for a JSON null.
                case "Length": reader.Read(); Length = Convert.ToInt64(reader.Value); break;
                case "ExpirationDate": ExpirationDate = reader.ReadAsDateTime() ?? DateTime.MinValue; break;
                case "Itag": Itag = reader.ReadAsInt32() ?? 0; break;
                case "Signature": Signature = reader.ReadAsString(); break;
                case "IsLive": IsLive = reader.ReadAsBoolean() ?? false; break;
                case "IsFromAdaptiveMap": IsFromAdaptiveMap = reader.ReadAsBoolean() ?? false; break;
                default: reader.Skip(); break;
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("Type");
            // This is the full type name with its namespace. Renaming or moving a link class makes
            // saved data name a missing type.
            jsonTextWriter.WriteValue(GetType().ToString());
            WriteProperties(jsonTextWriter);
            jsonTextWriter.WriteEndObject();
        }

        /// <summary>
        /// S is not written, so only the deciphered Signature survives a load.
        /// </summary>
        protected virtual void WriteProperties(JsonTextWriter writer)
        {
            writer.WritePropertyName("Url");
            writer.WriteValue(Url);
            writer.WritePropertyName("SourceUrl");
            writer.WriteValue(SourceUrl);
            writer.WritePropertyName("Length");
            writer.WriteValue(Length);
            writer.WritePropertyName("ExpirationDate");
            writer.WriteValue(ExpirationDate);
            writer.WritePropertyName("Itag");
            writer.WriteValue(Itag);
            writer.WritePropertyName("Signature");
            writer.WriteValue(Signature);
            writer.WritePropertyName("IsLive");
            writer.WriteValue(IsLive);
            writer.WritePropertyName("IsFromAdaptiveMap");
            writer.WriteValue(IsFromAdaptiveMap);
        }
    }

    public class VideoLink : MediaLink
    {
        public VideoQuality VideoStreamQuality { get; set; }
        public VideoStreamType StreamType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsDash { get; set; }
        /// <summary>The audio stream merged with a DASH (video only) stream.</summary>
        public AudioLink AudioLink { get; set; }

        /// <summary>
        /// WebM gives "webm", ThreeGp gives "3gp" and Unknown gives "unknown".
        /// </summary>
        public override string MediaFormat => StreamType == VideoStreamType.ThreeGp ? "3gp" : StreamType.ToString().ToLowerInvariant();

        public VideoLink()
        {
        }

        public VideoLink(string url, VideoQuality quality, VideoStreamType streamType, DateTime expirationDate, long length)
            : base(url, expirationDate, length)
        {
            VideoStreamQuality = quality;
            StreamType = streamType;
        }

        public override void UpdateLink()
        {
            base.UpdateLink();
            // The audio link is refreshed after the video link. If the video lookup throws, the
            // audio link stays as it was.
            AudioLink?.UpdateLink();
        }

        protected override void ReadProperty(string name, JsonTextReader reader)
        {
            switch (name)
            {
                case "VideoStreamQuality": VideoStreamQuality = (VideoQuality)(reader.ReadAsInt32() ?? 0); break;
                case "StreamType": StreamType = (VideoStreamType)(reader.ReadAsInt32() ?? 0); break;
                case "Width": Width = reader.ReadAsInt32() ?? 0; break;
                case "Height": Height = reader.ReadAsInt32() ?? 0; break;
                case "IsDash": IsDash = reader.ReadAsBoolean() ?? false; break;
                case "AudioLink":
                    // StartObject, then the "Type" name and value of the nested link.
                    reader.Read();
                    reader.Read();
                    reader.ReadAsString();
                    AudioLink = new AudioLink();
                    AudioLink.ReadJson(reader);
                    break;
                default: base.ReadProperty(name, reader); break;
            }
        }

        protected override void WriteProperties(JsonTextWriter writer)
        {
            base.WriteProperties(writer);
            writer.WritePropertyName("VideoStreamQuality");
            // Saved as integers, so the enum order is part of the format.
            writer.WriteValue((int)VideoStreamQuality);
            writer.WritePropertyName("StreamType");
            writer.WriteValue((int)StreamType);
            writer.WritePropertyName("Width");
            writer.WriteValue(Width);
            writer.WritePropertyName("Height");
            writer.WriteValue(Height);
            writer.WritePropertyName("IsDash");
            writer.WriteValue(IsDash);
            // Left out when null, so reading leaves AudioLink null.
            if (AudioLink != null)
            {
                writer.WritePropertyName("AudioLink");
                AudioLink.WriteJson(writer);
            }
        }
    }

    public class AudioLink : MediaLink
    {
        public AudioQuality AudioStreamQuality { get; set; }
        public AudioStreamType StreamType { get; set; }

        /// <summary>
        /// M4A gives "m4a".
        /// </summary>
        public override string MediaFormat => StreamType.ToString().ToLowerInvariant();

        public AudioLink()
        {
        }

        public AudioLink(string url, AudioQuality quality, AudioStreamType streamType, DateTime expirationDate, long length)
            : base(url, expirationDate, length)
        {
            AudioStreamQuality = quality;
            StreamType = streamType;
        }

        protected override void ReadProperty(string name, JsonTextReader reader)
        {
            switch (name)
            {
                case "AudioStreamQuality": AudioStreamQuality = (AudioQuality)(reader.ReadAsInt32() ?? 0); break;
                case "StreamType": StreamType = (AudioStreamType)(reader.ReadAsInt32() ?? 0); break;
                default: base.ReadProperty(name, reader); break;
            }
        }

        protected override void WriteProperties(JsonTextWriter writer)
        {
            base.WriteProperties(writer);
            writer.WritePropertyName("AudioStreamQuality");
            writer.WriteValue((int)AudioStreamQuality);
            writer.WritePropertyName("StreamType");
            writer.WriteValue((int)StreamType);
        }
    }
}
