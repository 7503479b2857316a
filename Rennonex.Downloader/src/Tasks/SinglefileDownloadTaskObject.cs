/*
 * Holds a single-file download task and converts it to and from a flat JSON object. WriteJson
 * writes the runtime type name, the file name and the byte range. ReadJson walks property tokens
 * until the object ends and restores the file name and byte range, leaving MediaLink as the caller
 * set it.
 */
using Newtonsoft.Json;

namespace Rennonex.Downloader.Tasks
{
    public sealed class SinglefileDownloadTaskObject : DownloadTaskObject, Rennonex.Common.IJsonSerializable
    {
        public MediaLink MediaLink { get; set; }
        public long BytesRange { get; private set; }

        public SinglefileDownloadTaskObject() : base() { }

        public SinglefileDownloadTaskObject(MediaLink mediaLink, string fileName, long bytesRange) : base(fileName)
        {
            MediaLink = mediaLink;
            BytesRange = bytesRange;
        }

        /// <summary>
        /// Properties that match neither name, such as the task type, are passed over because their
        /// value tokens are not property names, so the loop simply reads on.
        /// </summary>
        public void ReadJson(JsonTextReader jsonTextReader)
        {
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.TokenType == Newtonsoft.Json.JsonToken.EndObject)
                    break;

                if (jsonTextReader.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
                {
                    string propertyName = (string)jsonTextReader.Value;

                    if (propertyName == c_FileName)
                        FileName = jsonTextReader.ReadAsString();
                    if (propertyName == c_BytesRange)
                        BytesRange = (long?)jsonTextReader.ReadAsDecimal() ?? 0;
                }
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            {
                jsonTextWriter.WritePropertyName(c_TaskType);
                jsonTextWriter.WriteValue(GetType().ToString());

                jsonTextWriter.WritePropertyName(c_FileName);
                jsonTextWriter.WriteValue(FileName);

                jsonTextWriter.WritePropertyName(c_BytesRange);
                jsonTextWriter.WriteValue(BytesRange);
            }
            jsonTextWriter.WriteEndObject();
        }
    }
}
