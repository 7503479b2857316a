/*
 * Holds a media item's metadata and round-trips part of it through Newtonsoft JSON: WriteJson
 * emits a type name plus Title, SourceUrl and Duration, and ReadJson restores just those three.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Rennonex.Common;

namespace Rennonex.Downloader
{
  public class MediaInfo : IJsonSerializable
  {
    public virtual int Duration { get; set; }
    public bool FromWebSide { get; private set; }

    public string Title;
    public string SourceUrl;
    public IMediaLink[] Links;
    public string Description;
    public List<Thumbnail> Thumbnails;
    public MediaInfo()
    {
      // A new instance has an empty Thumbnails list rather than null.
      Thumbnails = new List<Thumbnail>();
    }

    public MediaInfo(bool fromWebSide) : this()
    {
      // FromWebSide is set only by this constructor, because its setter is private and no other
      // member assigns it.
      FromWebSide = fromWebSide;
    }

    public virtual MediaType MediaType
    {
      get
      {
        return MediaType.Unknown;
      }
    }

    public virtual void ReadJson(JsonTextReader jsonTextReader)
    {
      string property;

      // The loop stops at the first EndObject; other property names, such as the "type" that
      // WriteJson writes, are skipped along with their values.
      while (jsonTextReader.Read())
      {
        switch (jsonTextReader.TokenType)
        {
        case JsonToken.PropertyName:
          property = (string)jsonTextReader.Value;

          if (property == "SourceUrl")
          {
            SourceUrl = jsonTextReader.ReadAsString();
          }
          else if (property == "Title")
          {
            Title = jsonTextReader.ReadAsString();
          }
          else if (property == "Duration")
          {
            Duration = jsonTextReader.ReadAsInt32().Value;
          }
          break;

        case JsonToken.EndObject:
          return;
        }
      }
    }

    public virtual void WriteJson(JsonTextWriter jsonTextWriter)
    {
      jsonTextWriter.WriteStartObject();
      jsonTextWriter.WritePropertyName("type");
      // Writes the runtime type, so a subclass records its own type name rather than MediaInfo.
      jsonTextWriter.WriteValue(GetType().ToString());

      jsonTextWriter.WritePropertyName("Title");
      jsonTextWriter.WriteValue(Title);

      jsonTextWriter.WritePropertyName("SourceUrl");
      jsonTextWriter.WriteValue(SourceUrl);

      jsonTextWriter.WritePropertyName("Duration");
      jsonTextWriter.WriteValue(Duration);

      jsonTextWriter.WriteEndObject();
    }
  }

  public static class MediaInfoExtensions
  {
    public static bool IsLive(this MediaInfo mediaInfo)
    {
      // Playlists and items with no links are not live; otherwise every video link must be live,
      // and if no link is a video link, All over the empty sequence yields true.
      if(mediaInfo.MediaType != MediaType.Playlist && mediaInfo.Links.Length > 0)
      {
        return mediaInfo.Links.Where(l => l.IsVideoLink).All(l => l.ToVideoLink().IsLive);
      }
      return false;
    }
  }
}
