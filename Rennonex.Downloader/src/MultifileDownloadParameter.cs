using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rennonex.Common;
using Debug = System.Diagnostics.Debug;

namespace Rennonex.Downloader
{
    /// <summary>
    /// A single file for <see cref="MultifileDownloader"/>
    /// </summary>
    public class MultifileDownloadParameter : IJsonSerializable
    {
        internal MediaLink Link { get; private set; }
        public string FileName { get; private set; }
        /// <summary>
        /// -1 is the default when no range is given.
        /// </summary>
        public int ByteRange { get; private set; }

        public MultifileDownloadParameter()
        {
        }

        internal MultifileDownloadParameter(MediaLink link, string fileName,
            int byteRange = -1)
        {
            Link = link;
            FileName = fileName;
            ByteRange = byteRange;
        }

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // Reads properties until the end of this object; unknown property names are skipped.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }

                string propertyName = (string)jsonTextReader.Value;
                switch (propertyName)
                {
                    case "Link":
                        {
                            // Skips the start of the nested Link object and its "Type" name so
                            // that ReadAsString returns the type name written by the link.
                            jsonTextReader.Read();
                            jsonTextReader.Read();
                            string mediaLinkName = jsonTextReader.ReadAsString();
                            // The link's concrete type is resolved by name in this assembly, so
                            // the written type name must be a full type name from it.
                            Link = (MediaLink)Activator.CreateInstance(Assembly.Load("Rennonex.Downloader").GetType(mediaLinkName));
                            Link.ReadJson(jsonTextReader);
                            break;
                        }
                    case "ByteRange":
                        // A missing or null value becomes 0, not the constructor default of -1.
                        ByteRange = jsonTextReader.ReadAsInt32() ?? 0;
                        break;
                    case "FileName":
                        FileName = jsonTextReader.ReadAsString();
                        break;
                }
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("Type");
            jsonTextWriter.WriteValue(GetType().ToString());
            // Link is written only when set, so ReadJson leaves it null when absent.
            if (Link != null)
            {
                jsonTextWriter.WritePropertyName("Link");
                Link.WriteJson(jsonTextWriter);
            }

            jsonTextWriter.WritePropertyName("FileName");
            jsonTextWriter.WriteValue(FileName);
            jsonTextWriter.WritePropertyName("ByteRange");
            jsonTextWriter.WriteValue(ByteRange);
            jsonTextWriter.WriteEndObject();
        }
    }
}
