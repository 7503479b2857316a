/*
 * Groups individual download items into one playlist entry and derives the playlist's speed,
 * remaining time, size, progress and state from those children. The handler methods take child
 * events and recompute the aggregate from the whole Items collection after each change, while
 * OnItemsChanged keeps Size in step with additions and removals. Start launches queued children
 * within a simultaneous-download limit counted across all downloads. ReadJson, WriteJson and
 * ToDataObject persist the playlist together with its children. After loading,
 * UpdateAfterDeserialization reattaches each child's Parent and restores an error state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Rennonex.Converter;
using Rennonex.Downloader;
using Rennonex.Downloader.Tasks;

namespace Rennonex
{
    public partial class PlaylistDownloadItem: DownloadItem
    {
        /// <summary>
        /// Nullable; WriteJson writes it only when set, and ToDataObject stores it as an int?.
        /// </summary>
        public PlaylistFolderOptions? PlaylistFolderOption;
        
        public ObservableCollection<ActualDownloadItem> Items { get; set; } = new ObservableCollection<ActualDownloadItem>();

        /// <summary>
        /// Only busy children count, so two busy children at 300 and 200 bytes per second plus one
        /// idle child give 500.
        /// </summary>
        public override long Speed => Items.Where(di => di.IsBusy).Sum(activeDownload => activeDownload.Speed);

        /// <summary>
        /// Adds the remaining seconds of the busy children rather than taking the largest, so
        /// children with 30 and 50 seconds left give 80.
        /// </summary>
        public override long SecondsRemains => Items.Where(di => di.IsBusy).Sum(activeDownload => activeDownload.SecondsRemains);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Adds the size of the first new item only; Replace, Move and Reset actions leave Size
            // unchanged.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                Size += ((ActualDownloadItem)args.NewItems[0]).Size;
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                Size -= ((ActualDownloadItem)args.OldItems[0]).Size;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDownloadProgress(object sender, System.ComponentModel.ProgressChangedEventArgs args)
        {
            // A plain mean over all children, so children at 100, 50 and 0 give 50.
            Progress = Items.Sum(downloadItem => downloadItem.Progress) / Items.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDownloadFinished(object sender, DownloadFinishedEventArgs args)
        {
            // Requires every child to be Completed, so a single errored child keeps the playlist
            // from reaching Completed here.
            if (Items.All(di => di.State == DownloadState.Completed))
            {
                State = DownloadState.Completed;
                Progress = 100;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDownloadError(object sender, DownloadErrorEventArgs args)
        {
            // Marks Error only once no child is still running, for example one Completed child and
            // one Error child.
            if (Items.All(di => di.State == DownloadState.Completed || di.State == DownloadState.Error || di.State == DownloadState.Cancelled))
            {
                State = DownloadState.Error;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDownloadStateChanged(object sender, DownloadState state)
        {
            // A cancelling child switches the whole playlist at once, whatever the other children
            // are doing.
            if (state == DownloadState.Cancelling)
            {
                State = DownloadState.Cancelling;
                return;
            }

            // Any item downloading shows the playlist as downloading, with the items' average progress.
            if (state == DownloadState.Downloading)
                State = state;

            // The range check relies on the declared order of DownloadState: any state valued from
            // Completed through Converting, plus Skipped, counts as settled for this test.
            if (state == DownloadState.Cancelled &&
                Items.All(di => (di.State >= DownloadState.Completed && di.State <= DownloadState.Converting) || di.State == DownloadState.Skipped))
            {
                State = DownloadState.Cancelled;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConversionProgress(object sender, Converter.ProgressChangedEventArgs args)
        {
            // Shows Converting only while every child is converting.
            if (Items.All(di => di.State == DownloadState.Converting))
            {
                State = DownloadState.Converting;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConversionCompleted(object sender, ConversionCompletedEventArgs args)
        {
            // Unlike OnDownloadFinished, errored children count as finished here, so a playlist
            // with one Error child can still end as Completed.
            if (Items.All(di => di.State == DownloadState.Completed || di.State == DownloadState.Error))
            {
                State = DownloadState.Completed;
                Progress = 100;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Start()
        {
            // Counts busy actual downloads across the whole flattened download list, so the limit
            // is shared with other playlists and single downloads.
            List<DownloadItem> busyDownloads = DownloadItemViewModel.Instance.DownloadsFlatten.Where(d => d is ActualDownloadItem && d.IsBusy).ToList();
            int maxDownloads = Settings.Instance.MaxSimultaneousDownloads;

            // With a limit of 3 and one busy download, up to 2 queued children start.
            if (busyDownloads.Count < maxDownloads)
            {
                // Waiting items are taken in list order; once the shared limit is reached nothing
                // starts here.
                foreach (var item in Items.Where(di => di.State == DownloadState.Queued).Take(maxDownloads - busyDownloads.Count))
                {
                    item.Start();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool UpdateAfterDeserialization()
        {
            foreach (var downloadItem in Items)
            {
                // Sets the back-reference to this playlist before the child's own update runs.
                downloadItem.Parent = this;

                downloadItem.UpdateAfterDeserialization();
            }

            // One errored child marks the whole playlist as Error; the method reports true in
            // every case.
            if (Items.Any(di => di.State == DownloadState.Error))
            {
                State = DownloadState.Error;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ReadJson(JsonTextReader jsonTextReader)
        {
            // Consumes tokens until the end of this playlist's object, so the reader is left
            // positioned for the caller.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }

                string propertyName = (string) jsonTextReader.Value;

                if (propertyName == "Items")
                {
                    while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
                    {
                        // Each child object is located by its "$type" property, whose value names
                        // the concrete class; the child's ReadJson then consumes the rest of that
                        // object.
                        if (jsonTextReader.TokenType != JsonToken.PropertyName || !object.Equals(jsonTextReader.Value, "$type"))
                        {
                            continue;
                        }

                        ActualDownloadItem downloadItem =
                            (ActualDownloadItem) Activator.CreateInstance(Type.GetType(jsonTextReader.ReadAsString()));
                        downloadItem.ReadJson(jsonTextReader);

                        Items.Add(downloadItem);
                    }
                }
                else if (propertyName == "PlaylistFolderOption")
                {
                    // Stored as an integer and cast back to the enum; a JSON null gives a null
                    // option.
                    PlaylistFolderOption = (PlaylistFolderOptions?) jsonTextReader.ReadAsInt32();
                }
                else
                {
                    // Any other property goes to the base reader, which sees the reader positioned
                    // at the property name.
                    base.ReadJson(jsonTextReader);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void WriteJson(JsonTextWriter jsonTextWriter)
        {
            // "$type" comes first so a reader can choose the class before reading the other
            // properties.
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("$type");
            jsonTextWriter.WriteValue(this.GetType().ToString());

            base.WriteJson(jsonTextWriter);

            jsonTextWriter.WritePropertyName("Items");
            jsonTextWriter.WriteStartArray();
            // Each child is written through its DataObject form, created with cancelTasks set to
            // true.
            foreach (var dataObject in Items.Select(d => d.ToDataObject(true)))
            {
                dataObject.WriteJson(jsonTextWriter);
            }
            jsonTextWriter.WriteEndArray();

            // Omitted when null, so ReadJson then leaves the option null.
            if (PlaylistFolderOption != null)
            {
                jsonTextWriter.WritePropertyName("PlaylistFolderOption");
                jsonTextWriter.WriteValue((int) PlaylistFolderOption);
            }

            jsonTextWriter.WriteEndObject();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataObject ToDataObject(bool cancelTasks = true)
        {
            // A snapshot of the playlist's own fields; the cancelTasks argument is not used in
            // this method.
            DataObject dataObject = new DataObject
            {
                Progress = Progress,
                DownloadState = (int)State,
                MediaDuration = MediaInfo.Duration,
                TimeStamp = TimeStamp.Ticks,
                DownloadSize = Size,
                DownloadId = Id.ToString(),
                DownloadName = Name,
                FrameSize = FrameSize,
                MediaTitle = MediaInfo.Title,
                SourceUrl = MediaInfo.SourceUrl,
                ConversionProfile = ConversionProfile,
                DownloadTask = DownloadTask,
                PlaylistFolderOption = (int?) PlaylistFolderOption
            };

            // ToList builds a new list, but it holds the same child objects, not copies.
            dataObject.Items = Items.ToList();

            return dataObject;
        }
    }
}
