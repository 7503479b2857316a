/*
 * Holds metadata about a remote file (MIME type, range support, size and last-modified time) and
 * round-trips part of it as JSON. WriteJson emits the type name, size and last-modified ticks,
 * while ReadJson restores only size and last-modified, so MimeType and AcceptRanges keep their
 * defaults after reading.
 */
using System;

using Rennonex.Common;
using Newtonsoft.Json;

namespace Rennonex.Downloader.Core {
  [Serializable]
  public class RemoteFileInfo : IJsonSerializable {
    string mimeType;
    bool acceptRanges;
    long fileSize;
    DateTime lastModified;

    public string MimeType {
      get { return mimeType; }
      set { mimeType = value; }
    }

    public bool AcceptRanges {
      get { return acceptRanges; }
      set { acceptRanges = value; }
    }

    public long FileSize {
      get { return fileSize; }
      set { fileSize = value; }
    }

    public DateTime LastModified {
      get { return lastModified; }
      set { lastModified = value; }
    }

    public RemoteFileInfo() {
      // MinValue has 0 ticks, so an unset time is written as 0 and read back as MinValue.
      lastModified = DateTime.MinValue;
    }

    /// <summary>
    /// Reads tokens until the first EndObject and picks out file_size and last_modified; the
    /// "class" value and any other property values are passed over.
    /// </summary>
    public void ReadJson(JsonTextReader jsonTextReader) {
      string propertyName;
      while (jsonTextReader.Read()) {
        if (jsonTextReader.TokenType == JsonToken.EndObject) {
          break;
        }
        if (jsonTextReader.TokenType == JsonToken.PropertyName) {
          propertyName = (string)jsonTextReader.Value;
          if (propertyName == "file_size") {
            jsonTextReader.Read();
            FileSize = (long)jsonTextReader.Value;
          }
          else if (propertyName == "last_modified") {
            jsonTextReader.Read();
            LastModified = new DateTime((long)jsonTextReader.Value);
          }
        }
      }
    }

    public void WriteJson(JsonTextWriter jsonTextWriter) {
      jsonTextWriter.WriteStartObject();
      jsonTextWriter.WritePropertyName("class");
      jsonTextWriter.WriteValue(GetType().ToString());
      jsonTextWriter.WritePropertyName("file_size");
      jsonTextWriter.WriteValue(FileSize);
      jsonTextWriter.WritePropertyName("last_modified");
      // The time is stored as ticks; rebuilding from ticks gives an Unspecified Kind.
      jsonTextWriter.WriteValue(LastModified.Ticks);
      jsonTextWriter.WriteEndObject();
    }
  }
}
