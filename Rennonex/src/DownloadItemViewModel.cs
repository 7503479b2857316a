/*
 * Keeps the application's list of downloads and mirrors every add and remove into a TreeListView.
 * It limits how many downloads run at once by setting items to Queued and starting, pausing or
 * resuming them against Settings.Instance.MaxSimultaneousDownloads. A UI timer refreshes progress
 * columns and the Windows taskbar progress bar, and a thread-pool timer calls SaveState(false).
 * Initialize must run first: it creates the singleton and calls RestoreState(data), which hooks
 * the collection-changed handler before loading the saved JSON file so loaded items also reach the
 * tree. Removal can hand file cleanup to a thread-pool worker.
 */
using BrightIdeasSoftware;
using Microsoft.VisualBasic.FileIO;
using Microsoft.WindowsAPICodePack.Taskbar;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Rennonex.Common;
using Rennonex.Converter;
using Rennonex.Debug;
using Rennonex.Downloader;
using Rennonex.Downloader.Tasks;
using Rennonex.Model;
using File = System.IO.File;

namespace Rennonex
{
    partial class DownloadItemViewModel : IPreservable
    {
        /// <summary>
        /// Holds only top-level items; the children of a playlist live in its
        /// PlaylistDownloadItem.Items and never appear here directly.
        /// </summary>
        private ObservableCollection<DownloadItem> _downloads;
        /// <summary>
        /// Set by Initialize and null before it runs.
        /// </summary>
        internal static DownloadItemViewModel Instance { get; private set; }
        public ObservableCollection<DownloadItem> Downloads => _downloads ?? (_downloads = new ObservableCollection<DownloadItem>());

        private readonly TreeListView _treeListView;
        public TreeListView TreeListView => _treeListView;

        /// <summary>
        /// Queue order is list order: children of a playlist are queued in their playlist position,
        /// between the top-level items around it.
        /// </summary>
        public IEnumerable<DownloadItem> QueuedDownloadsFlatten => DownloadsFlatten.Where(download => download.State == DownloadState.Queued);

        /// <summary>
        /// Each playlist is replaced by its children, so playlist containers never appear; e.g. [A,
        /// P{B, C}, D] yields A, B, C, D. The query is lazy and reflects the lists at the moment it
        /// is enumerated.
        /// </summary>
        public IEnumerable<DownloadItem> DownloadsFlatten => Downloads.SelectMany(downloadItem => downloadItem is PlaylistDownloadItem ? ((PlaylistDownloadItem)downloadItem).Items.Cast<DownloadItem>() : new List<DownloadItem> { downloadItem });

        /// <summary>
        /// Held by SaveState while it walks and writes the items.
        /// </summary>
        private readonly object _locker;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and may touch the items and the
        /// tree view.
        /// </summary>
        private readonly System.Windows.Forms.Timer _updateDownloadStatsTimer;
        /// <summary>
        /// A System.Threading timer whose callback, OnSaveStateTimerTick, runs on a thread-pool
        /// thread.
        /// </summary>
        private readonly Timer _saveStateTimer;

        /// <summary>
        /// Attached in RestoreState(data). Only Add and Remove are handled; other collection
        /// actions leave the tree unchanged.
        /// </summary>
        private void OnDownloadsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (var downloadItem in e.OldItems)
                    {
                        _treeListView.RemoveObject(downloadItem);
                    }

                    // Network monitoring is only needed while there is at least one item in the
                    // list.
                    if (Downloads.Count == 0 && Program.NetworkMonitor.IsActive)
                    {
                        Program.NetworkMonitor.StopMonitorInternetConnection();
                    }

                    // A removed item may have freed a slot, so the next queued download gets a
                    // chance to start.
                    DequeueDownload();

                    // Once the list is empty the refresh timer stops and the taskbar bar is
                    // cleared; failures of the taskbar calls are ignored.
                    if (Downloads.Count == 0 && _updateDownloadStatsTimer.Enabled)
                    {
                        _updateDownloadStatsTimer.Stop();
                        try
                        {
                            TaskbarManager.Instance.SetProgressValue(0, 100);
                            TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
                        }
                        catch { }
                    }
                    break;

                case NotifyCollectionChangedAction.Add:
                    foreach (var downloadItem in e.NewItems)
                    {
                        _treeListView.AddObject(downloadItem);
                    }

                    // The first added item starts the refresh timer.
                    if (!_updateDownloadStatsTimer.Enabled)
                    {
                        _updateDownloadStatsTimer.Start();
                    }
                    break;
            }
        }

        /// <summary>
        /// Only top-level items are refreshed, so a playlist child is not refreshed here unless its
        /// top-level item itself is Downloading.
        /// </summary>
        private void OnUpdateDownloadStatsTimerTick(object sender, EventArgs args)
        {
            foreach (var download in Downloads)
            {
                if (download.State == DownloadState.Downloading)
                {
                    download.RaisePropertyChanged("Size");
                    download.RaisePropertyChanged("Position");
                    download.RaisePropertyChanged("Progress");
                }
            }

            try
            {
                var activeDownloads = Downloads.Where(d => d.State == DownloadState.Downloading).ToList();

                if (activeDownloads.Count > 0)
                {
                    // Integer average: progress values 40 and 71 give 111 / 2 = 55.
                    var averageProgress = activeDownloads.Sum(d => d.Progress) / activeDownloads.Count;
                    
                    TaskbarManager.Instance.SetProgressValue(averageProgress, 100);
                }
                else if (Downloads.Any(d => d.State == DownloadState.Converting))
                {
                    TaskbarManager.Instance.SetProgressValue(100, 100);
                    TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Indeterminate);
                }
                else
                {
                    TaskbarManager.Instance.SetProgressValue(0, 100);
                    TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
                }
            }
            catch { }
        }

        /// <summary>
        /// data is passed through to the deserializers; when it is a MainWindow, the legacy reader
        /// wires each item's status event to it.
        /// </summary>
        internal static void Initialize(object data, TreeListView treeListView)
        {
            Instance = new DownloadItemViewModel(treeListView);
            Instance.RestoreState(data);
        }

        /// <summary>
        /// The busy count is taken before the new item is added, so it is not counted. With
        /// simultaneous downloads disabled the item always starts; otherwise, with a cap of 2 and 2
        /// busy items, it is set to Queued. The state is set before the add so the
        /// collection-changed handler sees it.
        /// </summary>
        public void Add(DownloadItem downloadItem)
        {
            var activeDownloadsCount = DownloadsFlatten.Count(download => download is ActualDownloadItem && download.IsBusy);

            if (!Settings.Instance.AllowSimultaneousDownloads || activeDownloadsCount < Settings.Instance.MaxSimultaneousDownloads)
            {
                downloadItem.Start();
            }
            else
            {
                downloadItem.State = DownloadState.Queued;
            }

            Downloads.Add(downloadItem);
        }

        /// <summary>
        /// The item is added without the concurrency check that Add performs and without a Start
        /// call.
        /// </summary>
        internal void AddConversion(MainWindow window, string inputFileName, LocalFileMediaInfo fileMediaInfo, string outputFileName)
        {
            var conversionDownloadItem = new ActualDownloadItem(inputFileName, fileMediaInfo, outputFileName);
            conversionDownloadItem.RaiseSetStatus += window.SetStatus;
            Downloads.Add(conversionDownloadItem);
        }

        /// <summary>
        /// Drops the item from the top-level list, then from its playlist, or drops the whole
        /// playlist when it was the last child. Only Downloading, Error, Paused or Completed items
        /// get file cleanup; others return after the list update.
        /// </summary>
        internal void Remove(DownloadItem downloadItem)
        {
            if (downloadItem == null)
            {
                return;
            }

            Downloads.Remove(downloadItem);

            var actualDownloadItem = downloadItem as ActualDownloadItem;
            if (actualDownloadItem?.Parent != null)
            {
                if (actualDownloadItem.Parent.Items.Count > 1)
                {
                    actualDownloadItem.Parent.Items.Remove(actualDownloadItem);
                }
                else
                {
                    // The recursive call handles the parent playlist, including its own cleanup
                    // step.
                    Remove(actualDownloadItem.Parent);
                }
            }

            if (downloadItem.State != DownloadState.Downloading && downloadItem.State != DownloadState.Error
                && downloadItem.State != DownloadState.Paused && downloadItem.State != DownloadState.Completed)
            {
                return; 
            }

            try
            {
                var playlistDownloadItem = downloadItem as PlaylistDownloadItem;

                List<ActualDownloadItem> items;
                if (playlistDownloadItem != null)
                {
                    items = playlistDownloadItem.Items.ToList();
                }
                else
                {
                    // Any non-playlist item is treated as an ActualDownloadItem; another type
                    // throws here and is logged below.
                    items = new List<ActualDownloadItem> { (ActualDownloadItem)downloadItem };
                }
               
                // Cleanup runs on the thread pool because it may stop tasks and wait for them
                // before deleting files.
                ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveFilesForGivenDownloadItems), items);
            }
            catch (Exception e)
            {
                Log.Error("Failed to remove downloads: " + e.Message, null);
            }
        }

        /// <summary>
        /// Unlike Remove, this deletes the files whatever the item's state. It uses the recycle bin
        /// or a direct delete depending on DeleteDownloadToTrash.
        /// </summary>
        internal void Delete(DownloadItem downloadItem)
        {
            Downloads.Remove(downloadItem);

            if (downloadItem is PlaylistDownloadItem playlistDownloadItem)
            {
                foreach (var childDownloadItem in playlistDownloadItem.Items)
                {
                    // The recycle-bin path runs only for files that exist; otherwise
                    // SafeDeleteFile is used.
                    if (Settings.Instance.DeleteDownloadToTrash && File.Exists(childDownloadItem.FileName))
                    {
                        FileSystem.DeleteFile(childDownloadItem.FileName, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    }
                    else
                    {
                        FileSystemUtil.SafeDeleteFile(childDownloadItem.FileName, 0);
                    }
                }

                // The subfolder is located from the first child's file path. Directory.Delete
                // without the recursive flag succeeds only on an empty folder; failures are
                // logged.
                if (playlistDownloadItem.PlaylistFolderOption == PlaylistFolderOptions.NewSubfolder)
                {
                    var dir = Path.GetDirectoryName(playlistDownloadItem.Items.First().FileName);

                    try
                    {
                        Directory.Delete(dir);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                    }
                }
                return;
            }

            // Non-playlist items are assumed to be ActualDownloadItem; any other type throws here.
            var singleDownloadItem = (ActualDownloadItem)downloadItem;

            if (Settings.Instance.DeleteDownloadToTrash)
            {
                if (File.Exists(singleDownloadItem.FileName))
                {
                    FileSystem.DeleteFile(singleDownloadItem.FileName, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }

                foreach (var subtitle in singleDownloadItem.Subtitles)
                {
                    if (File.Exists(subtitle.SrtFilename))
                    {
                        FileSystem.DeleteFile(subtitle.SrtFilename, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    }
                }
            }
            else
            {
                FileSystemUtil.SafeDeleteFile(singleDownloadItem.FileName, 0);

                foreach (var subtitle in singleDownloadItem.Subtitles)
                {
                    FileSystemUtil.SafeDeleteFile(subtitle.SrtFilename, 0);
                }
            }

            // A playlist child is also taken out of its playlist, or the playlist is deleted when
            // this was its last child.
            if (singleDownloadItem.Parent == null)
            {
                return;
            }

            if (singleDownloadItem.Parent.Items.Count > 1)
            {
                singleDownloadItem.Parent.Items.Remove(singleDownloadItem);
            }
            else
            {
                Delete(singleDownloadItem.Parent);
            }
        }

        /// <summary>
        /// Acts only on an ActualDownloadItem that is Converting and has a ConversionTask; anything
        /// else is ignored.
        /// </summary>
        internal void CancelConversion(DownloadItem downloadItem)
        {
            var actualDownloadItem = downloadItem as ActualDownloadItem;

            if (actualDownloadItem == null || actualDownloadItem.State != DownloadState.Converting || actualDownloadItem.ConversionTask == null)
            {
                return;
            }

            // Removing first raises the collection-changed handler, which updates the tree and may
            // start the next queued item before the task is cancelled.
            Downloads.Remove(actualDownloadItem);
            actualDownloadItem.ConversionTask.Cancel();
        }

        /// <summary>
        /// Brings running downloads back in line with the settings. With simultaneous downloads
        /// off, every queued item not marked for deletion starts. Otherwise busy items over the cap
        /// are paused, or queued items start to fill free slots.
        /// </summary>
        internal void UpdateQueue()
        {
            if (!Settings.Instance.AllowSimultaneousDownloads)
            {
                foreach (var downloadItem in QueuedDownloadsFlatten.Where(download => !download.MarkedForDeletion))
                {
                    downloadItem.Start();
                }
                return;
            }
            var downloadItems = DownloadsFlatten.Where(downloadItem => downloadItem is ActualDownloadItem && downloadItem.IsBusy).ToList();

            var maxSimultaneousDownloads = Settings.Instance.MaxSimultaneousDownloads;
            if (downloadItems.Count > maxSimultaneousDownloads)
            {
                // Pauses from the end of the list: with 5 busy and a cap of 3, the last two are
                // paused. The explicit type argument selects LINQ's Reverse rather than
                // List<T>.Reverse, which reverses in place and returns nothing.
                foreach (var downloadItem in downloadItems.Reverse<DownloadItem>().Take(downloadItems.Count - maxSimultaneousDownloads))
                {
                    downloadItem.DownloadTask.Pause(true);
                }
            }
            else if (downloadItems.Count < maxSimultaneousDownloads)
            {
                // With a cap of 4 and 1 busy, the first 3 queued items in list order are started.
                foreach (var downloadItem in QueuedDownloadsFlatten.Take(maxSimultaneousDownloads - downloadItems.Count))
                {
                    downloadItem.Start();
                }
            }
        }

        /// <summary>
        /// Looks only at top-level items with the same FileNameFormat whose name, with its index
        /// stripped, equals the new name. If any match, the new item gets an indexed name chosen
        /// from the matching names.
        /// </summary>
        internal void IndexName(DownloadItem downloadItem)
        {
            var sameName = Downloads.Where(download => download.FileNameFormat == downloadItem.FileNameFormat && downloadItem.Name.Equals(download.Name.GetNameWithoutIndex())).ToList();
            if (sameName.Count > 0)
            {
                downloadItem.Name = downloadItem.Name.GetNameWithIndex(sameName.Select(di => di.Name).ToList());
            }
        }

        [Obsolete("For backward compatibility with v4.2.*")]
        private void Deserialize(JsonTextReader jsonTextReader, object data)
        {
            // Reads the legacy layout up to the end of the DownloadItems array. Each "Items" value
            // is a type name that is instantiated, read and converted to an ActualDownloadItem.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
            {
                if (jsonTextReader.TokenType == JsonToken.PropertyName && (string)jsonTextReader.Value == "Items")
                {
                    var oldFormatItem = (Model.DownloadItem)Activator.CreateInstance(Type.GetType(jsonTextReader.ReadAsString()));
                    oldFormatItem.ReadJson(jsonTextReader);
                    var actualDownloadItem = oldFormatItem.ToActualDownloadItem();

                    if (data is MainWindow window)
                    {
                        actualDownloadItem.RaiseSetStatus += window.SetStatus;
                    }

                    // Items are kept only when UpdateAfterDeserialization returns true.
                    if (actualDownloadItem.UpdateAfterDeserialization())
                    {
                        Downloads.Add(actualDownloadItem);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current layout: each object in the array becomes a DataObject, and a non-null
        /// Items list makes it a playlist. Unlike Deserialize, every object is added whatever
        /// UpdateAfterDeserialization returns, and data is not used.
        /// </summary>
        private void DeserializeV2(JsonTextReader jsonTextReader, object data)
        {
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
            {
                if (jsonTextReader.TokenType != JsonToken.StartObject)
                {
                    continue;
                }

                var dataObject = new DataObject();
                dataObject.ReadJson(jsonTextReader);

                DownloadItem downloadItem;
                if (dataObject.Items != null)
                {
                    downloadItem = new PlaylistDownloadItem(dataObject);
                } 
                else
                { 
                    downloadItem = new ActualDownloadItem(dataObject);
                }
                downloadItem.UpdateAfterDeserialization();
                Downloads.Add(downloadItem);
            }
        }

        /// <summary>
        /// Always reports true; setting it throws NotSupportedException.
        /// </summary>
        public bool NeedToSerialize
        {
            get => true;
            set => throw new System.NotSupportedException();
        }

        public void AddToStateManager()
        {
            ApplicationStateManager.Instance.AddObject(this);
        }

        public void RestoreState()
        {
            // Do nothing since data needs to be loaded
        }

        /// <summary>
        /// Called from Initialize. Attaching the handler before loading lets each restored item
        /// reach the tree view and start the refresh timer; a second call would attach it again. A
        /// missing file leaves the list empty. Any failure is logged, and items read before the
        /// failure stay.
        /// </summary>
        public void RestoreState(object data)
        {
            Downloads.CollectionChanged += OnDownloadsCollectionChanged;

            if (File.Exists(SharedConstants.SerializedDownloadsFileName))
            {
                try
                {
                    using (var fileStream = new FileStream(SharedConstants.SerializedDownloadsFileName, FileMode.Open, FileAccess.Read))
                    using (var sr = new StreamReader(fileStream))
                    using (var jsonTextReader = new JsonTextReader(sr))
                    {
                        Version version = null;
                        while (jsonTextReader.Read())
                        {
                            if (jsonTextReader.TokenType == JsonToken.PropertyName)
                            {
                                var propertyName = (string)jsonTextReader.Value;
                                if (propertyName.Equals("DownloadItems"))
                                {
                                    //for backward compatibility with v4.2.*
                                    if (version == null || version < new Version(4, 3, 0))
                                    {
                                        Deserialize(jsonTextReader, data);
                                    }
                                    else
                                    {
                                        DeserializeV2(jsonTextReader, data);
                                    }
                                }
                                else if (propertyName.Equals("Version"))
                                {
                                    // A malformed version string throws here and ends the load
                                    // through the catch below.
                                    version = Version.Parse(jsonTextReader.ReadAsString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates the file, and it is rewritten as {"Version": ...,
        /// "DownloadItems": [...]}. With RemoveAllFinishedFiles set, Cancelled items are left out
        /// and Completed items are removed from the list instead of written. cancelTasks is passed
        /// to ToDataObject, and the timer passes false.
        /// </summary>
        public void SaveState(bool cancelTasks = true)
        {
            try
            {
                using (var fileStream = new FileStream(SharedConstants.SerializedDownloadsFileName, FileMode.Create, FileAccess.Write))
                using (var sw = new StreamWriter(fileStream))
                using (var jsonTextWriter = new JsonTextWriter(sw))
                {
                    jsonTextWriter.WriteStartObject();
                    jsonTextWriter.WritePropertyName("Version");
                    jsonTextWriter.WriteValue(Program.Version);

                    jsonTextWriter.WritePropertyName("DownloadItems");
                    jsonTextWriter.WriteStartArray();

                    lock (_locker)
                    {
                        // ToList takes a snapshot, because Remove below changes Downloads during
                        // the loop, which would otherwise break the enumeration.
                        foreach (var downloadItem in Downloads.Where(downloadItem => !Settings.Instance.RemoveAllFinishedFiles || downloadItem.State != DownloadState.Cancelled).ToList())
                        {
                            if (Settings.Instance.RemoveAllFinishedFiles && downloadItem.State == DownloadState.Completed)
                            {
                                Remove(downloadItem);
                            }
                            else
                            {
                                downloadItem.ToDataObject(cancelTasks).WriteJson(jsonTextWriter);
                            }
                        }
                    }
                    jsonTextWriter.WriteEndArray();
                    jsonTextWriter.WriteEndObject();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save downloads: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Starts at most one item: the first queued ActualDownloadItem not marked for deletion,
        /// and only while the busy count is under the cap. With a cap of 2 and 1 busy item, one
        /// queued item starts.
        /// </summary>
        public void DequeueDownload()
        {
            if (DownloadsFlatten.Where(downloadItem => downloadItem is ActualDownloadItem && downloadItem.IsBusy).ToList().Count >= Settings.Instance.MaxSimultaneousDownloads)
            {
                return;
            }
            QueuedDownloadsFlatten.FirstOrDefault(downloadItem => downloadItem is ActualDownloadItem && !downloadItem.MarkedForDeletion)?.Start();
        }

        /// <summary>
        /// Pauses only the last busy item in list order, and only when the busy count is above the
        /// cap.
        /// </summary>
        public void EnqueueDownload()
        {
            var activeDownloads = DownloadsFlatten.Where(downloadItem => downloadItem is ActualDownloadItem && downloadItem.IsBusy).ToList();
            if (activeDownloads.Count > Settings.Instance.MaxSimultaneousDownloads)
            {
                activeDownloads.Last().DownloadTask.Pause(true);
            }
        }

        /// <summary>
        /// With simultaneous downloads on, the item's 1-based position decides whether it resumes.
        /// For a playlist child the position counts within its playlist, so the first child of any
        /// playlist is 1; otherwise it counts in the flattened list. A position past the cap while
        /// the cap is reached makes it Queued. When it resumes, EnqueueDownload pauses the last
        /// busy item if the busy count is now over the cap.
        /// </summary>
        public void ResumeDownload(DownloadItem downloadItem)
        {
            if (Settings.Instance.AllowSimultaneousDownloads)
            {
                var allDownloads = DownloadsFlatten.ToList();
                var allActiveDownloads = allDownloads.Where(download => download is ActualDownloadItem && download.IsBusy).ToList();

                int index;
                if (downloadItem is ActualDownloadItem actualDownloadItem && actualDownloadItem.Parent != null)
                {
                    index = actualDownloadItem.Parent.Items.IndexOf(actualDownloadItem) + 1;
                }
                else
                {
                    index = allDownloads.IndexOf(downloadItem) + 1;
                }

                if (index > Settings.Instance.MaxSimultaneousDownloads && allActiveDownloads.Count >= Settings.Instance.MaxSimultaneousDownloads)
                {
                    downloadItem.State = DownloadState.Queued;
                    return;
                }

                downloadItem.State = DownloadState.Processing;
                downloadItem.DownloadTask.Resume();
                EnqueueDownload();
            }
            else
            {
                downloadItem.State = DownloadState.Processing;
                downloadItem.DownloadTask.Resume();
            }
        }

        private void OnSaveStateTimerTick(object state)
        {
            // Periodic save that passes cancelTasks as false to ToDataObject.
            SaveState(false);
        }

        /// <summary>
        /// Receives the list built in Remove and runs on a thread-pool thread.
        /// </summary>
        private void RemoveFilesForGivenDownloadItems(object items)
        {
            foreach (var childDownloadItem in (List<ActualDownloadItem>)items)
            {
                if (childDownloadItem.State == DownloadState.Converting)
                {
                    // CancelConversion also removes the item from Downloads, which makes no change
                    // when Remove has already removed it.
                    CancelConversion(childDownloadItem);
                }
                // A completed download, alone or in a playlist, keeps its file.
                else if (childDownloadItem.DownloadTask != null && childDownloadItem.State != DownloadState.Completed)
                {
                    // The download task is a BackgroundWorker, so its busy state can be
                    // checked before stopping it.
                    if (childDownloadItem.DownloadTask.IsBusy)
                    {
                        // Stopping and then waiting comes before the deletes below, so the task is
                        // stopped before its files are deleted.
                        childDownloadItem.DownloadTask.Stop();
                        childDownloadItem.DownloadTask.WaitForCompletion(2000);
                    }

                    // A multi-file task is cleaned up through the file name of each of its parts;
                    // other tasks delete the item's single FileName.
                    if (childDownloadItem.DownloadTask is MultifileDownloadTask multifileDownloadTask && multifileDownloadTask.DownloadTaskObjects != null)
                    {
                        foreach (var singlefileDownloadTaskObject in multifileDownloadTask.DownloadTaskObjects)
                        {
                            FileSystemUtil.SafeDeleteFile(singlefileDownloadTaskObject.FileName, 0);
                        }
                    }
                    else
                    {
                        FileSystemUtil.SafeDeleteFile(childDownloadItem.FileName, 0);
                    }
                }
            }
        }
    }
}
