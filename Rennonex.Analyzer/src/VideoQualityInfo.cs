/*
 * Holds a video's format name, duration, byte size and an optional media link, and round-trips
 * them as one JSON object through a hand-driven Newtonsoft reader and writer. WriteJson puts an
 * "@type" entry with the runtime type name ahead of the fields. ReadJson scans property names
 * until the closing brace, and rebuilds the link by reading its type name and creating it through
 * reflection before it reads its own fields.
 */
using Rennonex.Downloader;
using Newtonsoft.Json;
using System;

namespace Rennonex.Analyzer
{
    public class VideoQualityInfo : Rennonex.Common.IJsonSerializable
    {
        private string formatName;
        private double duration;
        private long size;
        private MediaLink file;

        internal string FormatName
        {
            get => formatName;
            set => formatName = value;
        }

        internal double Duration
        {
            get => duration;
            set => duration = value;
        }

        internal long Size
        {
            get => size;
            set => size = value;
        }

        internal MediaLink File
        {
            get => file;
            set => file = value;
        }

        public void ReadJson(JsonTextReader sr)
        {
            while (sr.Read())
            {
                // Stops at the first EndObject token and leaves the reader on it; property names
                // it doesn't match, such as "@type", fall through and are skipped.
                if (sr.TokenType == JsonToken.EndObject) break;
                if (sr.TokenType != JsonToken.PropertyName) continue;

                string propertyName = (string)sr.Value;
                if (propertyName == nameof(FormatName))
                {
                    FormatName = sr.ReadAsString();
                    continue;
                }
                if (propertyName == nameof(Duration))
                {
                    sr.Read();
                    Duration = (double)sr.Value;
                    continue;
                }
                if (propertyName == nameof(Size))
                {
                    sr.Read();
                    Size = (long)sr.Value;
                    continue;
                }
                if (propertyName == nameof(File))
                {
                    // The first Read lands on the link's StartObject and the second on its "@type"
                    // name, so ReadAsString takes the type name that the link's WriteJson writes
                    // first.
                    sr.Read();
                    sr.Read();
                    string typeName = sr.ReadAsString();
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                    // Looks the type up by full name in the Rennonex.Downloader assembly and
                    // builds it with its parameterless constructor.
                    File = (MediaLink)Activator.CreateInstance(System.Reflection.Assembly.Load("Rennonex.Downloader").GetType(typeName));
                    // Continues from just after "@type" up to the link's own end, so the outer
                    // loop resumes at the next property.
                    File.ReadJson(sr);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                    continue;
                }
            }
        }

        public void WriteJson(JsonTextWriter sw)
        {
            sw.WriteStartObject();

            sw.WritePropertyName("@type");
            // For this class the value written is "Rennonex.Analyzer.VideoQualityInfo".
            sw.WriteValue(GetType().ToString());

            sw.WritePropertyName(nameof(FormatName));
            sw.WriteValue(FormatName);

            sw.WritePropertyName(nameof(Duration));
            sw.WriteValue(Duration);

            sw.WritePropertyName(nameof(Size));
            sw.WriteValue(Size);

            // A missing link leaves the property out, and ReadJson then leaves File unset.
            if (File is not null)
            {
                sw.WritePropertyName(nameof(File));
                File.WriteJson(sw);
            }

            sw.WriteEndObject();
        }
    }
}
