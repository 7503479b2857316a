/*
 * Saves and restores the state of one download entry as a JSON object through a Newtonsoft reader
 * and writer. Property names on both sides come from GetString by integer id, so a field
 * round-trips only while ReadJson and WriteJson use the same id for it. ReadJson builds nested
 * objects from the stream. It creates ConversionProfile and MediaLink from type names stored in
 * the JSON. It rebuilds DownloadTask from MediaLink, and it reads child entries recursively into
 * Items. WriteJson writes MediaLink before DownloadTask, because reading the task needs the link
 * to be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Rennonex.Common;
using Rennonex.Converter;
using Rennonex.Downloader;
using Rennonex.Downloader.Tasks;

namespace Rennonex {
    public class DataObject : IJsonSerializable {
        /// <summary>
        /// Subtitles starts as an empty list so that WriteJson can call Subtitles.Any() on an
        /// object that never read a subtitle array; ReadJson only ever replaces it with another new
        /// list.
        /// </summary>
        public DataObject() {
            Subtitles = new List<Subtitle>();
        }

        public int Progress;
        public int DownloadState;
        public int MediaDuration;
        public int? PlaylistFolderOption;
        public long TimeStamp;
        public long DownloadSize;
        public string DownloadId;
        public string DownloadName;
        public string FrameSize;
        public string DownloadFileName;
        public string MediaTitle;
        public string SourceUrl;
        public MediaLink MediaLink;
        public DownloadTask DownloadTask;
        public ConversionProfile ConversionProfile;
        /// <summary>
        /// Stays null unless the JSON held the item array, and WriteJson writes the array only when
        /// this is non-null, so null and empty round-trip differently.
        /// </summary>
        public List<ActualDownloadItem> Items;
        public List<Subtitle> Subtitles;

        /// <summary>
        /// Every JSON property name used here comes from this lookup. The same id picks the same
        /// name in reading and writing.
        /// </summary>
        private static string GetString(int id) {
            return vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(id);
        }

        /// <summary>
        /// Expects the reader to be at or just before the object's StartObject. It consumes tokens
        /// up to the matching EndObject, which lets a parent array loop continue after a nested
        /// item. Unknown property names are passed over, but their value tokens are still walked by
        /// the loop.
        /// </summary>
        public void ReadJson(JsonTextReader jsonTextReader) {
            while (jsonTextReader.Read()) {
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                    break;
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;

                string propertyName = (string)jsonTextReader.Value;

                if (propertyName == GetString(5722)) {
                    // ReadAsInt32 returns null for a JSON null, and .Value then throws, so these
                    // three fields must be stored as numbers.
                    Progress = jsonTextReader.ReadAsInt32().Value;
                } else if (propertyName == GetString(5742)) {
                    DownloadState = jsonTextReader.ReadAsInt32().Value;
                } else if (propertyName == GetString(5772)) {
                    MediaDuration = jsonTextReader.ReadAsInt32().Value;
                } else if (propertyName == GetString(5802)) {
                    // Reads the raw token instead of using a typed read. Newtonsoft gives integer
                    // tokens as boxed Int64, so the cast to long needs an integer token here.
                    jsonTextReader.Read();
                    TimeStamp = (long)jsonTextReader.Value;
                } else if (propertyName == GetString(5824)) {
                    jsonTextReader.Read();
                    DownloadSize = (long)jsonTextReader.Value;
                } else if (propertyName == GetString(5852)) {
                    DownloadId = jsonTextReader.ReadAsString();
                } else if (propertyName == GetString(5876)) {
                    DownloadName = jsonTextReader.ReadAsString();
                } else if (propertyName == GetString(5904)) {
                    FrameSize = jsonTextReader.ReadAsString();
                } else if (propertyName == GetString(5926)) {
                    DownloadFileName = jsonTextReader.ReadAsString();
                } else if (propertyName == GetString(5962)) {
                    MediaTitle = jsonTextReader.ReadAsString();
                } else if (propertyName == GetString(5986)) {
                    SourceUrl = jsonTextReader.ReadAsString();
                } else if (propertyName == GetString(5438)) {
                    // Stays nullable, so an absent or null value leaves it unset, matching the
                    // writer, which skips it when it has no value.
                    PlaylistFolderOption = jsonTextReader.ReadAsInt32();
                } else if (propertyName == GetString(6008)) {
                    // Two reads step onto the nested object's first property. ReadAsString then
                    // takes its value as a type name, which is resolved in a named assembly and
                    // built with its parameterless constructor. The new profile's own ReadJson
                    // reads the rest of that object.
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    string typeName = jsonTextReader.ReadAsString();
                    Assembly assembly = Assembly.Load(GetString(6132));
                    ConversionProfile = (ConversionProfile)Activator.CreateInstance(assembly.GetType(typeName));
                    ConversionProfile.ReadJson(jsonTextReader);
                } else if (propertyName == GetString(6046)) {
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    string typeName = jsonTextReader.ReadAsString();
                    Assembly assembly = Assembly.Load(GetString(6154));
                    MediaLink = (MediaLink)Activator.CreateInstance(assembly.GetType(typeName));
                    MediaLink.ReadJson(jsonTextReader);
                } else if (propertyName == GetString(6068)) {
                    // Steps three tokens into the nested value before handing over.
                    // ReadDownloadTask depends on MediaLink, so the link property must come
                    // earlier in the stream, which is the order WriteJson uses.
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    ReadDownloadTask(jsonTextReader);
                } else if (propertyName == GetString(6096)) {
                    // Each object in the array is read as a full DataObject, recursively, and then
                    // wrapped. Tokens that do not open an object are skipped until EndArray.
                    Items = new List<ActualDownloadItem>();
                    while (jsonTextReader.Read()) {
                        if (jsonTextReader.TokenType == JsonToken.EndArray)
                            break;
                        if (jsonTextReader.TokenType != JsonToken.StartObject)
                            continue;
                        DataObject item = new DataObject();
                        item.ReadJson(jsonTextReader);
                        Items.Add(new ActualDownloadItem(item));
                    }
                } else if (propertyName == GetString(6110)) {
                    // Each string element becomes one Subtitle, and other token kinds are ignored.
                    // The writer emits SrtFilename for each entry, so the strings are those file
                    // names.
                    Subtitles = new List<Subtitle>();
                    while (jsonTextReader.Read()) {
                        if (jsonTextReader.TokenType == JsonToken.EndArray)
                            break;
                        if (jsonTextReader.TokenType != JsonToken.String)
                            continue;
                        Subtitles.Add(new Subtitle((string)jsonTextReader.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the task type from MediaLink and then lets that task read its saved state.
        /// MediaLink must already be set, because the non-DASH branches read MediaLink.IsLive.
        /// </summary>
        private void ReadDownloadTask(JsonTextReader jsonTextReader) {
            IDownloadTaskObject taskObject;
            VideoLink videoLink = MediaLink as VideoLink;
            // A DASH video downloads its video and audio streams into two temporary files in the
            // default videos folder, and a multi-file task targets DownloadFileName.
            if (videoLink != null && videoLink.IsDash) {
                MediaLink audioLink = videoLink.AudioLink;
                List<SinglefileDownloadTaskObject> files = new List<SinglefileDownloadTaskObject> {
                    new SinglefileDownloadTaskObject(videoLink, FileSystemUtil.GetTempFileName(videoLink.MediaFormat, Settings.Instance.DefaultVideosDownloadFolder), -1L),
                    new SinglefileDownloadTaskObject(audioLink, FileSystemUtil.GetTempFileName(audioLink.MediaFormat, Settings.Instance.DefaultVideosDownloadFolder), -1L)
                };
                taskObject = new MultifileDownloadTaskObject(DownloadFileName, files);
                DownloadTask = new MultifileDownloadTask(taskObject);
            } else if (!MediaLink.IsLive) {
                taskObject = new SinglefileDownloadTaskObject(MediaLink, DownloadFileName, -1L);
                DownloadTask = new SinglefileDownloadTask(taskObject);
            } else {
                taskObject = new StreamRecordingTaskObject(MediaLink, DownloadFileName);
                DownloadTask = new StreamRecordingTask(taskObject);
            }
            DownloadTask.ReadJson(jsonTextReader, MediaLink);
        }

        /// <summary>
        /// Writes one complete object. Optional references and FrameSize are left out when null,
        /// while DownloadId, DownloadName, MediaTitle and SourceUrl are always written, as JSON
        /// null if they are null.
        /// </summary>
        public void WriteJson(JsonTextWriter jsonTextWriter) {
            jsonTextWriter.WriteStartObject();

            if (DownloadFileName != null) {
                jsonTextWriter.WritePropertyName(GetString(5926));
                jsonTextWriter.WriteValue(DownloadFileName);
            }
            if (ConversionProfile != null) {
                jsonTextWriter.WritePropertyName(GetString(6008));
                ConversionProfile.WriteJson(jsonTextWriter);
            }
            if (MediaLink != null) {
                jsonTextWriter.WritePropertyName(GetString(6046));
                MediaLink.WriteJson(jsonTextWriter);
            }
            // This comes after MediaLink, so a reader that handles properties in stream order has
            // the link ready when it rebuilds the task.
            if (DownloadTask != null) {
                jsonTextWriter.WritePropertyName(GetString(6068));
                DownloadTask.WriteJson(jsonTextWriter);
            }

            // These numeric fields are always present, which suits ReadJson's use of .Value on
            // their integer reads.
            jsonTextWriter.WritePropertyName(GetString(5722));
            jsonTextWriter.WriteValue(Progress);
            jsonTextWriter.WritePropertyName(GetString(5742));
            jsonTextWriter.WriteValue(DownloadState);
            jsonTextWriter.WritePropertyName(GetString(5772));
            jsonTextWriter.WriteValue(MediaDuration);
            jsonTextWriter.WritePropertyName(GetString(5802));
            jsonTextWriter.WriteValue(TimeStamp);
            jsonTextWriter.WritePropertyName(GetString(5824));
            jsonTextWriter.WriteValue(DownloadSize);
            jsonTextWriter.WritePropertyName(GetString(5852));
            jsonTextWriter.WriteValue(DownloadId);
            jsonTextWriter.WritePropertyName(GetString(5876));
            jsonTextWriter.WriteValue(DownloadName);

            if (FrameSize != null) {
                jsonTextWriter.WritePropertyName(GetString(5904));
                jsonTextWriter.WriteValue(FrameSize);
            }

            jsonTextWriter.WritePropertyName(GetString(5962));
            jsonTextWriter.WriteValue(MediaTitle);
            jsonTextWriter.WritePropertyName(GetString(5986));
            jsonTextWriter.WriteValue(SourceUrl);

            if (PlaylistFolderOption.HasValue) {
                jsonTextWriter.WritePropertyName(GetString(5438));
                jsonTextWriter.WriteValue(PlaylistFolderOption);
            }

            if (Items != null) {
                jsonTextWriter.WritePropertyName(GetString(6096));
                jsonTextWriter.WriteStartArray();
                // Each child is turned back into a DataObject with ToDataObject(true) and written
                // recursively, in the same shape that ReadJson parses into Items.
                foreach (DataObject item in Items.Select(downloadItem => downloadItem.ToDataObject(true)))
                    item.WriteJson(jsonTextWriter);
                jsonTextWriter.WriteEndArray();
            }

            // The array is left out entirely when the list is empty. Reading then keeps the empty
            // list from the constructor.
            if (Subtitles.Any()) {
                jsonTextWriter.WritePropertyName(GetString(6110));
                jsonTextWriter.WriteStartArray();
                foreach (Subtitle subtitle in Subtitles)
                    jsonTextWriter.WriteValue(subtitle.SrtFilename);
                jsonTextWriter.WriteEndArray();
            }

            jsonTextWriter.WriteEndObject();
        }
    }
}
