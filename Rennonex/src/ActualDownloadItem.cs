/*
 * Models one media download that moves through download, an optional DASH merge, conversion and
 * subtitle embedding, and saves itself to JSON. Start picks a unique target name, builds a
 * single-file, multi-file or stream-recording task and subscribes the handlers. Task events then
 * drive State, Progress and Size. A finished download may start an FfmpegWrapper, whose completion
 * handler can chain one more conversion from a merge's original profile. Events also go to the
 * parent playlist item when one is set. UpdateAfterDeserialization reattaches the same handlers
 * after ReadJson restores an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Rennonex.Ads;
using Rennonex.Common;
using Rennonex.Common.Reporting;
using Rennonex.Converter;
using Rennonex.Downloader;
using Rennonex.Downloader.Tasks;
using Rennonex.License;
using Rennonex.Localization;
using FileMergeTaskParameters = Rennonex.Converter.FileMergeTaskParameters;
using MediaLink = Rennonex.Downloader.MediaLink;
using MergeProfile = Rennonex.Converter.MergeProfile;

namespace Rennonex
{
    /// <summary>
    /// Represents a single file that can be downloaded and optionally converted.
    /// </summary>
    public partial class ActualDownloadItem : DownloadItem
    {
        /// <summary>
        /// Shared by all instances, so the bottom ad is shown after at most one finished download
        /// while it stays true; the code here only ever sets it to true.
        /// </summary>
        static bool _downloadHasShownTheAd;
        MediaLink _mediaLink;
        string _fileName;
        Converter.ConversionTask _conversionTask;
        bool _audioFile;
        PlaylistDownloadItem _parent;
        Exception _error;
        /// <summary>
        /// Start calls AddRange on this list, so it must be non-null before Start runs.
        /// </summary>
        List<Subtitle> _subtitles;
        public MediaLink MediaLink
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _mediaLink; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _mediaLink = value; }
        }

        public string FileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _fileName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _fileName = value; RaisePropertyChanged("FileName"); }
        }

        internal ConversionTask ConversionTask
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _conversionTask; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _conversionTask = value; }
        }

        public bool AudioFile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _audioFile; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _audioFile = value; }
        }

        /// <summary>
        /// Follows the current FileName. While a conversion is pending, that is the temporary
        /// download file rather than the final output.
        /// </summary>
        public bool FileExists
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return File.Exists(FileName); }
        }

        public override string FileNameFormat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Without a profile the link's format is upper-cased, so "mp4" gives "MP4".
                // SetFileName lower-cases this value again before comparing it with an extension.
                return ConversionProfile == null
                    ? MediaLink.MediaFormat.ToUpper()
                    : ConversionProfile.FormatName;
            }
        }

        public PlaylistDownloadItem Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _parent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _parent = value; }
        }

        public Exception Error
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _error; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _error = value; }
        }

        public List<Subtitle> Subtitles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _subtitles; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _subtitles = value; }
        }

        /// <summary>
        /// Returns the target unchanged when nothing exists at that path and at most one flattened
        /// item matches this item's output name (or FileName when there is no profile). A count of
        /// 1 allows for a single match, such as the item itself. Otherwise it collects the names
        /// already in use on disk and in the queue, and asks GetNameWithIndex for a free one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string SetFileName(string targetFileName)
        {
            List<ActualDownloadItem> downloads = DownloadItemViewModel.Instance.DownloadsFlatten.Where(di => di is ActualDownloadItem).Cast<ActualDownloadItem>().ToList();

            if (!File.Exists(targetFileName) && downloads.Count(di => ConversionProfile != null ? ConversionProfile.OutputFileName == di.FileName : FileName == di.FileName) <= 1)
                return targetFileName;

            string directory = Path.GetDirectoryName(targetFileName);

            // The directory is created first so that Directory.GetFiles below does not throw on a
            // missing folder.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            string extension = Path.GetExtension(targetFileName).ToLower();
            string fileNameFormat = extension.Replace(".", String.Empty);

            // Only queued items whose format matches the extension and whose name equals this
            // item's name, with any index removed, count as competing names.
            List<ActualDownloadItem> itemsWithSameFileNameFormat = downloads.Where(di => fileNameFormat.Equals(di.FileNameFormat.ToLower()) && Name.GetNameWithoutIndex().Equals(di.Name.GetNameWithoutIndex())).ToList();

            string fileName = Path.GetFileNameWithoutExtension(targetFileName).GetNameWithoutIndex();

            string[] existingFiles = Directory.GetFiles(directory, "*" + extension, SearchOption.TopDirectoryOnly);

            IEnumerable<string> queuedOrDownloadingFiles = itemsWithSameFileNameFormat.Select(di => di.FileName);

            // Union removes duplicate paths before the extensions are stripped. For example, an
            // existing "clip.mp4" adds "clip", and GetNameWithIndex must then return a name that
            // is not in the list.
            List<string> fileNamesInUse =
                existingFiles.Union(queuedOrDownloadingFiles).ToList().Select(Path.GetFileNameWithoutExtension).ToList().Where(filename => fileName.Equals(filename.GetNameWithoutIndex())).Distinct().ToList();

            fileName = fileName.GetNameWithIndex(fileNamesInUse);

            return Path.Combine(directory, fileName + extension);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Start()
        {
            // When a task already exists it is only resumed. Naming, the temp-file swap and
            // subtitle queuing therefore happen on the first start only.
            State = Downloader.DownloadState.Starting;

            if (DownloadTask != null)
            {
                DownloadTask.Resume();
                return;
            }

            FileName = SetFileName(FileName);

            // With a conversion profile, the unique name becomes the conversion output and the
            // download goes to a temp file with the link's format. OnConversionCompleted later
            // sets FileName back to the output name.
            if (ConversionProfile != null)
            {
                ConversionProfile.OutputFileName = FileName;
                FileName = FileSystemUtil.GetTempFileName(MediaLink.MediaFormat.ToLowerInvariant(), null);
            }

            // MediaInfo must be a VideoInfo here, because the cast throws otherwise. Only
            // subtitles whose Use flag is set are added.
            Subtitles.AddRange(((VideoInfo)MediaInfo).Subtitles.Where(s => s.Use));
            // Subtitles download on a pool thread alongside the media. FileName has already been
            // swapped to the temp name by this point when a profile is set.
            ThreadPool.QueueUserWorkItem(DownloadSubtitles);

            VideoLink link = MediaLink as VideoLink;

            if (link != null && link.IsDash)
            {
                // Video and audio go to separate temp files in the default videos folder.
                // OnDownloadFinished merges them once the multi-file task reports completion.
                List<SinglefileDownloadTaskObject> downloadTaskObjects = new List<SinglefileDownloadTaskObject> {new SinglefileDownloadTaskObject(link, FileSystemUtil.GetTempFileName(link.MediaFormat, Settings.Instance.DefaultVideosDownloadFolder), -1), new SinglefileDownloadTaskObject(link.AudioLink, FileSystemUtil.GetTempFileName(link.AudioLink.MediaFormat, Settings.Instance.DefaultVideosDownloadFolder), -1)};
                IDownloadTaskObject taskObject = new MultifileDownloadTaskObject(FileName, downloadTaskObjects);
                DownloadTask = new MultifileDownloadTask(taskObject);
            }
            else if (MediaLink.IsLive)
            {
                DownloadTask = new StreamRecordingTask(new StreamRecordingTaskObject(MediaLink, FileName));
            }
            else
            {
                IDownloadTaskObject taskObject = new SinglefileDownloadTaskObject(MediaLink, FileName, -1);
                DownloadTask = new SinglefileDownloadTask(taskObject);
            }

            // Handlers are attached before DownloadTask.Start so that early events are not lost.
            // The parent receives progress directly from the task.
            DownloadTask.ProgressChanged += OnDownloadProgress;
            DownloadTask.DownloadFinished += OnDownloadFinished;
            DownloadTask.DownloadError += OnDownloadError;
            DownloadTask.DownloadStateChanged += OnDownloadStateChanged;
            if (Parent != null)
                DownloadTask.ProgressChanged += Parent.OnDownloadProgress;
            DownloadTask.Start();
        }

        /// <summary>
        /// Returns false only when a restored merge is missing an input file; every other path
        /// returns true. A conversion that was in progress restarts from the stored profile's
        /// input, because the running conversion is not saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool UpdateAfterDeserialization()
        {
            if (State == Downloader.DownloadState.Converting)
            {
                MergeProfile mergeProfile = this.ConversionProfile as MergeProfile;

                // Reads exactly two inputs, matching the video and audio pair that the DASH path
                // merges.
                if (mergeProfile != null && !(File.Exists(mergeProfile.MergeParameters.Input[0]) && File.Exists(mergeProfile.MergeParameters.Input[1])))
                    return false;

                ConversionTask = new FfmpegWrapper();
                ConversionTask.ProgressChanged += OnConversionProgress;
                ConversionTask.ConversionCompleted += OnConversionCompleted;
                if (Parent != null)
                {
                    ConversionTask.ProgressChanged += Parent.OnConversionProgress;
                    ConversionTask.ConversionCompleted += Parent.OnConversionCompleted;
                }

                ConversionTask.Convert(ConversionProfile.InputFileName, ConversionProfile);
                return true;
            }

            // Without a task the item never started, so there is nothing to rewire.
            if (DownloadTask == null)
                return true;

            // Event subscriptions are not saved in JSON, so the same set that Start attaches is
            // attached again here.
            DownloadTask.ProgressChanged += OnDownloadProgress;
            DownloadTask.DownloadFinished += OnDownloadFinished;
            DownloadTask.DownloadError += OnDownloadError;
            DownloadTask.DownloadStateChanged += OnDownloadStateChanged;
            if (Parent != null)
                DownloadTask.ProgressChanged += Parent.OnDownloadProgress;

            // A task that reports completion while its file is gone turns the item into an Error,
            // which GetDownloadStatus then shows as a missing file.
            if (DownloadTask.IsCompleted && !FileExists)
            {
                State = Downloader.DownloadState.Error;
                return true;
            }

            if (Progress >= 100)
                return true;

            Downloader.DownloadState state = State;

            // Items saved while starting are started again, and downloading items resume through
            // their task's own restore. Other states are left untouched.
            if (state == Downloader.DownloadState.Starting)
            {
                DownloadTask.Start();
                return true;
            }

            if (state == Downloader.DownloadState.Downloading)
                DownloadTask.UpdateAfterDeserialization();

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool HasSameFormat(Converter.ConversionProfile profile)
        {
            // The profile's format name is lower-cased, but the extension is compared as it is,
            // without its leading dot.
            return profile.FormatName.ToLowerInvariant() == Path.GetExtension(FileName).TrimStart('.');
        }

        /// <summary>
        /// The embedding setting is nullable, and a null value counts as off. When embedding is on,
        /// null is passed in place of FileName.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void DownloadSubtitles(object state)
        {
            foreach (Subtitle subtitle in Subtitles)
            {
                bool embedInVideo = Settings.Instance.EmbedSubtitlesInVideo == true;

                subtitle.Download(embedInVideo ? null : FileName);
            }
        }

        /// <summary>
        /// The state object must be the subtitle sequence. Deletion waits one second before
        /// removing each subtitle's file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DeleteSubtitleFiles(object state)
        {
            IEnumerable<Subtitle> subtitles = (IEnumerable<Subtitle>) state;

            Thread.Sleep(1000);

            foreach (Subtitle subtitle in subtitles)
                subtitle.DeleteSubtitleFileName();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetDownloadStatus()
        {
            // Completed shows a missing-file text when the file is gone. Non-error states use the
            // base text. Errors prefer the exception message, then a missing file, then the
            // generic error text.
            Downloader.DownloadState state = State;

            if (state == Downloader.DownloadState.Completed)
                return FileExists ? Strings.Completed : Strings.FileMissingOnComputer;

            if (state != Downloader.DownloadState.Error)
                return base.GetDownloadStatus();

            if (Error != null)
                return Error.Message;

            if (!FileExists)
                return Strings.FileMissingOnComputer;

            return Strings.Error;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnDownloadProgress(object sender, System.ComponentModel.ProgressChangedEventArgs args)
        {
            // Progress is copied for every task type. The recording fields below apply only when
            // the user state is a StreamRecordingTaskProgressObject, and in that case the sender
            // must be a BackgroundWorker.
            Progress = args.ProgressPercentage;

            StreamRecordingTaskProgressObject userState = args.UserState as StreamRecordingTaskProgressObject;

            if (userState != null && !((BackgroundWorker) sender).CancellationPending)
            {
                Duration = userState.Duration;
                Size = userState.Length;
                State = Downloader.DownloadState.Recording;

                // An unlicensed, non-trial recording is stopped once Duration reaches 5 * 60. The
                // CancellationPending check keeps further progress events from showing the prompt
                // again while the stop is pending. Choosing Subscribe opens the order page.
                if (!LicenseHelper.IsGenuine && !LicenseHelper.IsTrialActivated && Duration >= 5 * 60 && !DownloadTask.CancellationPending)
                {
                    DownloadTask.Stop();
                    PromptWindow prompt = new PromptWindow(Application.ProductName, Strings.LiveVideoTrialMessage2, null, new Dictionary<string, DialogResult>() {{Strings.MaybeLater, DialogResult.No}, {Strings.Subscribe, DialogResult.Yes}});
                    if (prompt.ShowDialog() == DialogResult.Yes)
                        MainWindow.RunDefaultApp("https://www.store.example/order1.aspx", false, false);
                }
            }

            SinglefileDownloadTask singlefileDownloadTask = sender as SinglefileDownloadTask;

            if (singlefileDownloadTask == null)
                return;

            // Size is taken from the link's length only while it is still 0, so a size already
            // known is kept.
            if (Size == 0)
                Size = singlefileDownloadTask.DownloadTaskObject.MediaLink.Length;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnDownloadFinished(object sender, DownloadFinishedEventArgs args)
        {
            // Multi-file tasks end in a merge instead of completion. The completion handler then
            // takes over setting the final state.
            MultifileDownloadTask multifileDownloadTask = sender as MultifileDownloadTask;

            if (multifileDownloadTask != null)
            {
                List<string> inputFiles = multifileDownloadTask.DownloadTaskObjects.Select(taskObject => taskObject.FileName).ToList();

                ConversionTask = new FfmpegWrapper();
                ConversionTask.ProgressChanged += OnConversionProgress;
                ConversionTask.ConversionCompleted += OnConversionCompleted;
                if (Parent != null)
                {
                    ConversionTask.ProgressChanged += Parent.OnConversionProgress;
                    ConversionTask.ConversionCompleted += Parent.OnConversionCompleted;
                }

                // The merge output takes the first input's extension. For example, inputs "a.webm"
                // and "b.m4a" with task name "clip.mp4" give "clip.webm".
                FileMergeTaskParameters parameters = new FileMergeTaskParameters {Input = inputFiles, Output = Path.ChangeExtension(multifileDownloadTask.FileName, Path.GetExtension(inputFiles[0]))};

                // The prior profile is kept so it can run after the merge, unless it is already a
                // merge profile; that avoids nesting one merge inside another.
                Converter.ConversionProfile originalProfile = ConversionProfile is MergeProfile ? null : ConversionProfile;

                // At most 120 selected subtitles are passed. DeleteInputFile is false because the
                // completion handler deletes the merge inputs itself.
                ConversionProfile = new MergeProfile
                {
                    MergeParameters = parameters,
                    DeleteInputFile = false,
                    OriginalProfile = originalProfile,
                    Subtitles = ((VideoInfo) MediaInfo).Subtitles.Where(s => s.Use).Take(120).ToList(),
                    EmbedSubtitles = Settings.Instance.EmbedSubtitlesInVideo.GetValueOrDefault()
                };

                ConversionTask.Convert(multifileDownloadTask.FileName, ConversionProfile);
                State = Downloader.DownloadState.Merging;
            }
            else
            {
                // The plain path marks the item Completed with its size straight away. A
                // conversion started below then moves State to Converting.
                Progress = 100;
                State = Downloader.DownloadState.Completed;
                TimeStamp = DateTime.Now;
                Size = new FileInfo(FileName).Length;

                List<Subtitle> subtitles = ((VideoInfo) MediaInfo).Subtitles.Where(s => s.Use).Take(120).ToList();

                // The profile's Equals is called with the bare extension, and a conversion of the
                // task's file runs when it returns false.
                if (ConversionProfile != null && !ConversionProfile.Equals(Path.GetExtension(FileName).TrimStart('.')))
                {
                    ConversionTask = new FfmpegWrapper();
                    ConversionTask.ProgressChanged += OnConversionProgress;
                    ConversionTask.ConversionCompleted += OnConversionCompleted;
                    if (Parent != null)
                    {
                        ConversionTask.ProgressChanged += Parent.OnConversionProgress;
                        ConversionTask.ConversionCompleted += Parent.OnConversionCompleted;
                    }

                    ConversionTask.Convert(DownloadTask.FileName, ConversionProfile);
                    State = Downloader.DownloadState.Converting;
                }
                else if (subtitles.Count > 0 && Settings.Instance.EmbedSubtitlesInVideo == true)
                {
                    // The download is copied to a temp file in the same folder, and the copy is
                    // converted back onto FileName. DeleteInputFile then removes the copy. No
                    // progress or parent handlers are attached, so State stays Completed during
                    // embedding.
                    string inputFileName = FileSystemUtil.GetTempFileName(Path.GetExtension(FileName).TrimStart('.'), Path.GetDirectoryName(FileName));

                    File.Copy(FileName, inputFileName);

                    EmbedSubtitlesProfile profile = new EmbedSubtitlesProfile {Subtitles = subtitles, InputFileName = inputFileName, OutputFileName = FileName, DeleteInputFile = true, EmbedSubtitles = Settings.Instance.EmbedSubtitlesInVideo == true};

                    ConversionTask = new FfmpegWrapper();
                    ConversionTask.ConversionCompleted += OnConversionCompleted;
                    ConversionTask.Convert(inputFileName, profile);
                }

                // Refreshes the list and starts the next queued download in both plain cases,
                // whether or not a conversion was started.
                DownloadItemViewModel.Instance.TreeListView.BuildList();
                DownloadItemViewModel.Instance.DequeueDownload();
            }

            // The parent is told about both merge and plain finishes.
            PlaylistDownloadItem parent = Parent;
            if (parent != null)
                parent.OnDownloadFinished(sender, args);

            // Licensed or trial users skip the ad, as does any run in which it was already shown.
            // A choice value of 1 returns without setting the flag, so the check runs again on
            // later finishes.
            if (LicenseHelper.IsGenuine || LicenseHelper.IsTrialActivated || _downloadHasShownTheAd)
                return;

            int result = lum_sdk.api.choice;

            if (result == 1)
                return;

            AdsHelper.ShowBottomAd();
            _downloadHasShownTheAd = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnDownloadError(object sender, DownloadErrorEventArgs args)
        {
            // The error is recorded, the parent is notified and the queue advances before
            // reporting. Reporting below applies only to top-level items that have an exception.
            Error = args.Exception;
            State = Downloader.DownloadState.Error;
            TimeStamp = DateTime.Now;
            PlaylistDownloadItem parent = Parent;
            if (parent != null)
                parent.OnDownloadError(sender, args);
            DownloadItemViewModel.Instance.DequeueDownload();

            RaiseSetStatusEvent(null);

            if (Parent != null || Error == null)
                return;

            // IO errors whose message carries the IGNORED_IO_ERROR marker are not reported.
            if (Error is IOException && Error.Message.Contains("IGNORED_IO_ERROR"))
                return;

            // Add throws on a duplicate key, so the check keeps a second pass over the same
            // exception from failing. The value stored is the monitor's Connected flag.
            if (!Error.Data.Contains(Strings.ProtectionStatus))
                Error.Data.Add(Strings.ProtectionStatus, Program.NetworkMonitor.Connected);

            ReportingHelper.SendException(Error, Settings.Instance.LogFileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnDownloadStateChanged(object sender, Downloader.DownloadState state)
        {
            // Mirrors the task's state and forwards it to the parent before the monitoring rules
            // below are checked.
            State = state;

            PlaylistDownloadItem parent = Parent;
            if (parent != null)
                parent.OnDownloadStateChanged(sender, state);

            switch (State)
            {
                case Downloader.DownloadState.Error:
                case Downloader.DownloadState.Completed:
                case Downloader.DownloadState.Paused:
                case Downloader.DownloadState.Queued:
                    // Network monitoring stops once no item in Downloads is still Downloading.
                    // Entering Downloading starts it if it is inactive.
                    if (Program.NetworkMonitor.IsActive &&
                        DownloadItemViewModel.Instance.Downloads.All(di => di.State != Downloader.DownloadState.Downloading))
                        Program.NetworkMonitor.StopMonitorInternetConnection();
                    break;
                case Downloader.DownloadState.Downloading:
                    if (!Program.NetworkMonitor.IsActive)
                        Program.NetworkMonitor.StartMonitorInternetConnection();
                    break;
            }

            // Only items without a parent trigger DequeueDownload when they become Queued.
            if (State == Downloader.DownloadState.Queued && Parent == null)
                DownloadItemViewModel.Instance.DequeueDownload();

            RaiseSetStatusEvent(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnConversionProgress(object sender, Converter.ProgressChangedEventArgs args)
        {
            // Every progress report sets State to Converting. FrameSize comes from the wrapper, so
            // ConversionTask must be an FfmpegWrapper.
            State = Downloader.DownloadState.Converting;
            Progress = args.ProgressInPercent;
            FrameSize = ((FfmpegWrapper)ConversionTask).VideoSize;
            RaiseSetStatusEvent(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnConversionCompleted(object sender, ConversionCompletedEventArgs args)
        {
            // The profile is refreshed from the wrapper that finished, because a merge or embed
            // run replaces the item's earlier profile.
            ConversionProfile = ((FfmpegWrapper)sender).ConversionProfile;

            if (args.Succeeded)
            {
                Converter.ConversionProfile profile = null;

                EmbedSubtitlesProfile embedSubtitlesProfile = ConversionProfile as EmbedSubtitlesProfile;

                if (embedSubtitlesProfile != null)
                    ThreadPool.QueueUserWorkItem(DeleteSubtitleFiles, embedSubtitlesProfile.Subtitles);

                MergeProfile mergeProfile = ConversionProfile as MergeProfile;

                if (mergeProfile != null)
                {
                    profile = mergeProfile.OriginalProfile;

                    // Merge inputs and subtitle files are removed on a pool thread after a
                    // one-second wait, so this handler does not block.
                    ThreadPool.QueueUserWorkItem((state) =>
                    {
                        Thread.Sleep(1000);

                        foreach (string input in ((IEnumerable<string>) state)) { FileSystemUtil.SafeDeleteFile(input, 0); }
                        foreach (Subtitle subtitle in mergeProfile.Subtitles) { subtitle.DeleteSubtitleFileName(); }
                    }, mergeProfile.MergeParameters.Input);
                }

                // When no original profile remains, the item completes: the input is deleted if
                // the profile asks, and FileName becomes the output name. If the output cannot be
                // read, Size falls back to 0.
                if (profile == null)
                {
                    State = Downloader.DownloadState.Completed;

                    if (ConversionProfile.DeleteInputFile)
                        FileSystemUtil.SafeDeleteFile(ConversionProfile.InputFileName, 0);

                    FileName = ConversionProfile.OutputFileName;

                    try
                    {
                        Size = new FileInfo(FileName).Length;
                    }
                    catch
                    {
                        Size = 0;
                    }

                    Progress = 100;
                    TimeStamp = DateTime.Now;
                    RaiseSetStatusEvent(null);
                }
                else if (!profile.Equals(Path.GetExtension(FileName).TrimStart('.')))
                {
                    // Chains the saved profile after a merge, converting the task's file name and
                    // attaching the same handlers as the first conversion.
                    ConversionTask = new FfmpegWrapper();
                    ConversionTask.ProgressChanged += OnConversionProgress;
                    ConversionTask.ConversionCompleted += OnConversionCompleted;
                    if (Parent != null)
                    {
                        ConversionTask.ProgressChanged += Parent.OnConversionProgress;
                        ConversionTask.ConversionCompleted += Parent.OnConversionCompleted;
                    }

                    ConversionProfile = profile;
                    ConversionTask.Convert(DownloadTask.FileName, profile);
                    State = Downloader.DownloadState.Converting;
                }
            }
            else if (args.IsCanceled)
            {
                // A cancelled merge sleeps one second on the handler's thread, then deletes both
                // inputs and the partial output. Other profiles delete FileName only when
                // DeleteInputFile is set, and any exception from that is ignored.
                State = Downloader.DownloadState.Paused;

                if (ConversionProfile is MergeProfile)
                {
                    Thread.Sleep(1000);

                    foreach (string input in ((MergeProfile) ConversionProfile).MergeParameters.Input)
                        FileSystemUtil.SafeDeleteFile(input, 0);

                    FileSystemUtil.SafeDeleteFile(ConversionProfile.OutputFileName, 0);
                }
                else
                {
                    try
                    {
                        if (ConversionProfile.DeleteInputFile)
                            FileSystemUtil.SafeDeleteFile(FileName, 0);
                    }
                    catch
                    {
                    }
                }
            }
            else if (args.Error != null)
            {
                // A hardware-acceleration failure is shown as information and the same wrapper
                // runs again. The early return skips the list rebuild and dequeue for this round.
                if (args.Error is Converter.HardwareAccelerationException)
                {
                    MessageBox.Show(args.Error.Message, Strings.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    FfmpegWrapper ffmpegWrapper = (FfmpegWrapper) sender;
                    ffmpegWrapper.Convert();
                    return;
                }

                State = Downloader.DownloadState.Error;
                TimeStamp = DateTime.Now;
                MessageBox.Show(args.Error.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Fills FrameSize from the wrapper when no progress event set it.
            if (String.IsNullOrWhiteSpace(FrameSize))
                FrameSize = ((FfmpegWrapper)ConversionTask).VideoSize;

            // Runs after success, cancellation and ordinary errors: it rebuilds the list, advances
            // the queue and stops monitoring when nothing is downloading.
            DownloadItemViewModel.Instance.TreeListView.BuildList();
            DownloadItemViewModel.Instance.DequeueDownload();

            if (Program.NetworkMonitor.IsActive &&
                DownloadItemViewModel.Instance.Downloads.All(di => di.State != Downloader.DownloadState.Downloading))
                Program.NetworkMonitor.StopMonitorInternetConnection();
        }

        /// <summary>
        /// Reads properties until this item's closing brace. FileName, DownloadTask and MediaLink
        /// are handled here, and any other property is passed to the base reader at its name token.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ReadJson(JsonTextReader jsonTextReader)
        {
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                    break;

                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;

                string propertyName = (String) jsonTextReader.Value;

                if (propertyName == "FileName")
                {
                    FileName = jsonTextReader.ReadAsString();
                    continue;
                }

                if (propertyName == "DownloadTask")
                {
                    // Two Read calls move past the nested object's opening and its type property
                    // name. The next value read is the task's class name, which is resolved by
                    // reflection in the "Rennonex" assembly. The order therefore depends on
                    // WriteJson writing the type name first.
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    string downloadTaskClass = jsonTextReader.ReadAsString();
                    Assembly assembly = Assembly.Load("Rennonex");
                    DownloadTask = (DownloadTask) Activator.CreateInstance(assembly.GetType(downloadTaskClass));
                    DownloadTask.ReadJson(jsonTextReader);
                }
                else if (propertyName == "MediaLink")
                {
                    // Uses the same two-read skip as the task branch. The link's class name must
                    // resolve to a type in the "Rennonex" assembly with a parameterless
                    // constructor.
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    string mediaLinkClassName = jsonTextReader.ReadAsString();
                    Assembly executingAssembly = Assembly.Load("Rennonex");
                    MediaLink = (MediaLink) Activator.CreateInstance(executingAssembly.GetType(mediaLinkClassName));
                    MediaLink.ReadJson(jsonTextReader);
                }
                else
                    base.ReadJson(jsonTextReader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void WriteJson(JsonTextWriter jsonTextWriter)
        {
            // The type name is written first, then the base fields, FileName, and the task and
            // link when present. A null task or link is left out, and ReadJson then leaves it
            // unset.
            jsonTextWriter.WriteStartObject();

            jsonTextWriter.WritePropertyName("DownloadTaskType");
            jsonTextWriter.WriteValue(GetType().ToString());

            base.WriteJson(jsonTextWriter);

            jsonTextWriter.WritePropertyName("FileName");
            jsonTextWriter.WriteValue(FileName);

            if (DownloadTask != null)
            {
                jsonTextWriter.WritePropertyName("DownloadTask");
                DownloadTask.WriteJson(jsonTextWriter);
            }

            if (MediaLink != null)
            {
                jsonTextWriter.WritePropertyName("MediaLink");
                MediaLink.WriteJson(jsonTextWriter);
            }

            jsonTextWriter.WriteEndObject();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataObject ToDataObject(bool cancelTasks = true)
        {
            // When cancelTasks is true, a recording is stopped and awaited before the snapshot, so
            // the copied size and duration come from a stopped task.
            if (DownloadTask is StreamRecordingTask && cancelTasks)
            {
                DownloadTask.Stop();
                DownloadTask.WaitForCompletion(-1);
            }

            // State is stored as its int value and TimeStamp as ticks. MediaInfo must be non-null
            // because its title and source URL are read.
            return new DataObject
            {
                Progress = Progress,
                DownloadState = (int)State,
                MediaDuration = Duration,
                TimeStamp = TimeStamp.Ticks,
                DownloadSize = Size,
                DownloadId = Id.ToString(),
                DownloadName = Name,
                FrameSize = FrameSize,
                DownloadFileName = FileName,
                MediaTitle = MediaInfo.Title,
                SourceUrl = MediaInfo.SourceUrl,
                ConversionProfile =  ConversionProfile,
                MediaLink = MediaLink,
                DownloadTask =  DownloadTask,
                Subtitles = this.Subtitles
            };
        }
    }
}
