using System.Net;
using Newtonsoft.Json;
using Rennonex.Common;

namespace Rennonex.Downloader.Core
{
    /// <summary>
    /// One byte range [StartPosition, EndPosition) of the file; EndPosition is -1 while the size is
    /// unknown. Transfered counts the bytes of the range already written.
    /// </summary>
    public class Segment : IJsonSerializable
    {
        public long StartPosition { get; set; }
        public long EndPosition { get; set; }
        public long Transfered { get; set; }

        internal HttpWebRequest Request;

        public long Position => StartPosition + Transfered;
        public bool IsDone => EndPosition >= 0 && Position >= EndPosition;

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // Like RemoteFileInfo: the "class" value was read by the caller; reads to the object's end.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;
                string propertyName = (string)jsonTextReader.Value;
                jsonTextReader.Read();
                if (propertyName == "start_position")
                    StartPosition = (long)jsonTextReader.Value;
                else if (propertyName == "end_position")
                    EndPosition = (long)jsonTextReader.Value;
                else if (propertyName == "transfered")
                    Transfered = (long)jsonTextReader.Value;
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("class");
            jsonTextWriter.WriteValue(GetType().ToString());
            jsonTextWriter.WritePropertyName("start_position");
            jsonTextWriter.WriteValue(StartPosition);
            jsonTextWriter.WritePropertyName("end_position");
            jsonTextWriter.WriteValue(EndPosition);
            jsonTextWriter.WritePropertyName("transfered");
            jsonTextWriter.WriteValue(Transfered);
            jsonTextWriter.WriteEndObject();
        }
    }
}
