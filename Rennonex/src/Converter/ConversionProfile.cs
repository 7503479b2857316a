using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Rennonex.Downloader;

namespace Rennonex.Converter
{
    /// <summary>
    /// What a conversion makes of InputFileName: the target format and the ffmpeg arguments for
    /// it. A profile equals a file extension when that extension is already its format.
    /// </summary>
    public abstract class ConversionProfile
    {
        public string InputFileName { get; set; }

        public string OutputFileName { get; set; }

        /// <summary>
        /// Defaults to true, but ReadJson sets it to false when the saved value is missing or null.
        /// </summary>
        public bool DeleteInputFile { get; set; } = true;

        /// <summary>The target format in upper case, which is also the output file's extension.</summary>
        public abstract string FormatName { get; }

        /// <summary>
        /// FfmpegWrapper passes true to GetCodecArguments only for profiles that override this with
        /// true.
        /// </summary>
        internal virtual bool CanUseHardwareAcceleration => false;

        /// <summary>The ffmpeg codec options placed between the input and the output file.</summary>
        protected virtual string GetCodecArguments(bool useHardwareAcceleration) => "";

        internal virtual string GetArguments(bool useHardwareAcceleration)
        {
            // The codec options sit between the input and the output. For example, AAC gives -i
            // "a.webm" -vn -c:a aac -b:a 192k "a.aac".
            return "-i " + Quote(InputFileName) + " " + GetCodecArguments(useHardwareAcceleration) + " " + Quote(OutputFileName);
        }

        /// <summary>
        /// Compared with a string, a profile equals the file extension of its format.
        /// </summary>
        public override bool Equals(object obj)
        {
            string extension = obj as string;

            // Anything that is not a string, including null, falls back to reference equality.
            return extension != null
                ? string.Equals(FormatName, extension, StringComparison.OrdinalIgnoreCase)
                : base.Equals(obj);
        }

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Writes the type name first: the reader creates the profile from it before reading the
        /// rest.
        /// </summary>
        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("Type");
            // The full type name is what MergeProfile later resolves within this assembly to
            // recreate the profile.
            jsonTextWriter.WriteValue(GetType().FullName);
            jsonTextWriter.WritePropertyName("InputFileName");
            jsonTextWriter.WriteValue(InputFileName);
            jsonTextWriter.WritePropertyName("OutputFileName");
            jsonTextWriter.WriteValue(OutputFileName);
            jsonTextWriter.WritePropertyName("DeleteInputFile");
            jsonTextWriter.WriteValue(DeleteInputFile);
            WriteProperties(jsonTextWriter);
            jsonTextWriter.WriteEndObject();
        }

        /// <summary>
        /// Reads the properties after the type name, up to the end of the object.
        /// </summary>
        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // The loop stops at this object's closing brace. Nested values are consumed by the
            // property readers, so their ends do not stop this loop.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;

                switch ((string) jsonTextReader.Value)
                {
                    case "InputFileName":
                        InputFileName = jsonTextReader.ReadAsString();
                        break;
                    case "OutputFileName":
                        OutputFileName = jsonTextReader.ReadAsString();
                        break;
                    case "DeleteInputFile":
                        // A missing or null value reads as false, not as the default true.
                        DeleteInputFile = jsonTextReader.ReadAsBoolean() == true;
                        break;
                    default:
                        // Names not handled here go to the subclass; the base version skips the
                        // value.
                        ReadProperty((string) jsonTextReader.Value, jsonTextReader);
                        break;
                }
            }
        }

        protected virtual void WriteProperties(JsonTextWriter jsonTextWriter)
        {
        }

        protected virtual void ReadProperty(string propertyName, JsonTextReader jsonTextReader)
        {
            // Skip consumes the whole value, including a nested object or array, so reading
            // resumes at the next property.
            jsonTextReader.Skip();
        }

        internal static string Quote(string fileName) => "\"" + fileName + "\"";
    }

    public class Mp4ConversionProfile : ConversionProfile
    {
        public static readonly IEnumerable<AudioStreamType> PreferredAudioStreamTypesStatic = new[] { AudioStreamType.M4A, AudioStreamType.Mp4 };

        public override string FormatName => "MP4";

        internal override bool CanUseHardwareAcceleration => true;

        protected override string GetCodecArguments(bool useHardwareAcceleration)
        {
            // Both branches encode H.264; only the encoder differs.
            return (useHardwareAcceleration ? "-c:v h264_nvenc" : "-c:v libx264 -preset veryfast") + " -c:a aac -b:a 192k";
        }
    }

    public class WebmConversionProfile : ConversionProfile
    {
        public static readonly IEnumerable<AudioStreamType> PreferredAudioStreamTypesStatic = new[] { AudioStreamType.WebM };

        public override string FormatName => "WEBM";

        protected override string GetCodecArguments(bool useHardwareAcceleration) => "-c:v libvpx -b:v 1M -c:a libvorbis";
    }

    public class FlvConversionProfile : ConversionProfile
    {
        public static readonly IEnumerable<AudioStreamType> PreferredAudioStreamTypesStatic = new[] { AudioStreamType.M4A, AudioStreamType.Mp4 };

        public override string FormatName => "FLV";

        internal override bool CanUseHardwareAcceleration => true;

        protected override string GetCodecArguments(bool useHardwareAcceleration)
        {
            // FLV audio is encoded as AAC resampled to 44100 Hz.
            return (useHardwareAcceleration ? "-c:v h264_nvenc" : "-c:v libx264 -preset veryfast") + " -c:a aac -ar 44100";
        }
    }

    public class AacConversionProfile : ConversionProfile
    {
        public static readonly IEnumerable<AudioStreamType> PreferredAudioStreamTypesStatic = new[] { AudioStreamType.M4A, AudioStreamType.Mp4 };

        public override string FormatName => "AAC";

        /// <summary>
        /// -vn drops the video, so only the audio stream is encoded.
        /// </summary>
        protected override string GetCodecArguments(bool useHardwareAcceleration) => "-vn -c:a aac -b:a 192k";
    }

    public class Mp3ConversionProfile : ConversionProfile
    {
        public override string FormatName => "MP3";

        protected override string GetCodecArguments(bool useHardwareAcceleration) => "-vn -c:a libmp3lame -q:a 2";
    }

    /// <summary>
    /// Puts the separately downloaded video and audio streams into MergeParameters.Output,
    /// optionally with the subtitles as subtitle tracks. OriginalProfile is the user's conversion
    /// that runs after the merge.
    /// </summary>
    public class MergeProfile : ConversionProfile
    {
        public FileMergeTaskParameters MergeParameters { get; set; } = new FileMergeTaskParameters();

        public ConversionProfile OriginalProfile { get; set; }

        public List<Subtitle> Subtitles { get; set; } = new List<Subtitle>();

        public bool EmbedSubtitles { get; set; }

        /// <summary>
        /// Taken from the output's extension, so "clip.mkv" gives "MKV". With no output set, the
        /// name is empty.
        /// </summary>
        public override string FormatName => Path.GetExtension(MergeParameters.Output ?? "").TrimStart('.').ToUpperInvariant();

        internal override string GetArguments(bool useHardwareAcceleration)
        {
            // The output is copied into OutputFileName because SubtitleCodec and the final quoted
            // output read that property.
            OutputFileName = MergeParameters.Output;

            List<string> inputs = MergeParameters.Input.ToList();
            // Only subtitle files that exist on disk become inputs.
            List<string> subtitleFiles = EmbedSubtitles ? SubtitleFiles(Subtitles) : new List<string>();

            // The video comes from the first input and the audio from the second, so Input must
            // list video first. Subtitles are numbered after the inputs, e.g. -i "v.mp4" -i
            // "a.m4a" -i "s.srt" -map 0:v:0 -map 1:a:0 -map 2 -c:v copy -c:a copy -c:s mov_text
            // "out.mp4".
            return string.Join(" ", inputs.Concat(subtitleFiles).Select(file => "-i " + Quote(file)))
                + " -map 0:v:0 -map 1:a:0"
                + string.Concat(subtitleFiles.Select((file, index) => " -map " + (inputs.Count + index)))
                + " -c:v copy -c:a copy" + SubtitleCodec(OutputFileName, subtitleFiles)
                + " " + Quote(OutputFileName);
        }

        protected override void WriteProperties(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WritePropertyName("Input");
            jsonTextWriter.WriteStartArray();
            foreach (string input in MergeParameters.Input)
                jsonTextWriter.WriteValue(input);
            jsonTextWriter.WriteEndArray();
            jsonTextWriter.WritePropertyName("Output");
            jsonTextWriter.WriteValue(MergeParameters.Output);
            jsonTextWriter.WritePropertyName("EmbedSubtitles");
            jsonTextWriter.WriteValue(EmbedSubtitles);
            WriteSubtitles(jsonTextWriter, Subtitles);

            // The nested profile is omitted when null, so reading it back leaves OriginalProfile
            // null.
            if (OriginalProfile != null)
            {
                jsonTextWriter.WritePropertyName("OriginalProfile");
                OriginalProfile.WriteJson(jsonTextWriter);
            }
        }

        protected override void ReadProperty(string propertyName, JsonTextReader jsonTextReader)
        {
            switch (propertyName)
            {
                case "Input":
                    MergeParameters.Input = ReadStrings(jsonTextReader);
                    break;
                case "Output":
                    MergeParameters.Output = jsonTextReader.ReadAsString();
                    break;
                case "EmbedSubtitles":
                    EmbedSubtitles = jsonTextReader.ReadAsBoolean() == true;
                    break;
                case "Subtitles":
                    Subtitles = ReadStrings(jsonTextReader).Select(file => new Subtitle(file)).ToList();
                    break;
                case "OriginalProfile":
                    // The nested profile starts with its type name, as WriteJson writes it.
                    jsonTextReader.Read();
                    // The two reads step onto the nested StartObject and then the "Type" name, so
                    // ReadAsString yields the type name.
                    jsonTextReader.Read();
                    // Only types in this assembly resolve. An unknown name gives no type, and
                    // creating the instance then throws.
                    OriginalProfile = (ConversionProfile) Activator.CreateInstance(typeof(ConversionProfile).Assembly.GetType(jsonTextReader.ReadAsString()));
                    OriginalProfile.ReadJson(jsonTextReader);
                    break;
                default:
                    base.ReadProperty(propertyName, jsonTextReader);
                    break;
            }
        }

        /// <summary>
        /// A downloaded caption is written to a temporary .srt; one restored from a saved list
        /// only has its file name.
        /// </summary>
        internal static List<string> SubtitleFiles(IEnumerable<Subtitle> subtitles)
        {
            return subtitles.Select(subtitle => subtitle.Raw != null ? subtitle.GetFileName(".srt") : subtitle.SrtFilename)
                .Where(File.Exists).ToList();
        }

        /// <summary>MP4 holds mov_text subtitles, WebM only WebVTT, other containers take SRT.</summary>
        internal static string SubtitleCodec(string outputFileName, List<string> subtitleFiles)
        {
            if (subtitleFiles.Count == 0)
                return "";

            switch (Path.GetExtension(outputFileName).ToLowerInvariant())
            {
                case ".mp4":
                    return " -c:s mov_text";
                case ".webm":
                    return " -c:s webvtt";
                default:
                    return " -c:s srt";
            }
        }

        internal static void WriteSubtitles(JsonTextWriter jsonTextWriter, IEnumerable<Subtitle> subtitles)
        {
            jsonTextWriter.WritePropertyName("Subtitles");
            jsonTextWriter.WriteStartArray();
            foreach (Subtitle subtitle in subtitles)
                jsonTextWriter.WriteValue(subtitle.SrtFilename);
            jsonTextWriter.WriteEndArray();
        }

        internal static List<string> ReadStrings(JsonTextReader jsonTextReader)
        {
            List<string> values = new List<string>();
            // This first read steps onto the StartArray token; the loop then collects values until
            // EndArray.
            jsonTextReader.Read();

            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
                values.Add((string) jsonTextReader.Value);

            return values;
        }
    }

    /// <summary>
    /// Copies a finished video into OutputFileName with the subtitles as subtitle tracks.
    /// </summary>
    public class EmbedSubtitlesProfile : ConversionProfile
    {
        public List<Subtitle> Subtitles { get; set; } = new List<Subtitle>();

        public bool EmbedSubtitles { get; set; }

        public override string FormatName => Path.GetExtension(OutputFileName ?? "").TrimStart('.').ToUpperInvariant();

        internal override string GetArguments(bool useHardwareAcceleration)
        {
            List<string> subtitleFiles = EmbedSubtitles ? MergeProfile.SubtitleFiles(Subtitles) : new List<string>();

            // Input 0 is the video, so subtitle n is mapped as n + 1; two subtitles give -map 0
            // -map 1 -map 2. -c copy keeps every stream unchanged, and a subtitle codec follows
            // only when subtitles exist.
            return "-i " + Quote(InputFileName)
                + string.Concat(subtitleFiles.Select(file => " -i " + Quote(file)))
                + " -map 0" + string.Concat(subtitleFiles.Select((file, index) => " -map " + (index + 1)))
                + " -c copy" + MergeProfile.SubtitleCodec(OutputFileName, subtitleFiles)
                + " " + Quote(OutputFileName);
        }

        protected override void WriteProperties(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WritePropertyName("EmbedSubtitles");
            jsonTextWriter.WriteValue(EmbedSubtitles);
            MergeProfile.WriteSubtitles(jsonTextWriter, Subtitles);
        }

        protected override void ReadProperty(string propertyName, JsonTextReader jsonTextReader)
        {
            if (propertyName == "EmbedSubtitles")
                EmbedSubtitles = jsonTextReader.ReadAsBoolean() == true;
            else if (propertyName == "Subtitles")
                Subtitles = MergeProfile.ReadStrings(jsonTextReader).Select(file => new Subtitle(file)).ToList();
            else
                base.ReadProperty(propertyName, jsonTextReader);
        }
    }
}
