using System;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Rennonex.Converter;
using Rennonex.Downloader;
using Rennonex.Downloader.Tasks;

namespace Rennonex
{
    /// <summary>
    /// A row of the download list: a single download (ActualDownloadItem) or a playlist.
    /// </summary>
    public abstract class DownloadItem : INotifyPropertyChanged
    {
        private DownloadState _state;
        private int _progress;
        private long _size;
        private string _name;

        /// <summary>
        /// A new item gets a fresh id, and its time stamp is the local time of creation.
        /// </summary>
        protected DownloadItem()
        {
            Id = Guid.NewGuid();
            TimeStamp = DateTime.Now;
        }

        protected DownloadItem(DataObject dataObject)
        {
            // DownloadId must hold a valid Guid string. Guid.Parse throws on null or malformed
            // text, and the item is then not built.
            Id = Guid.Parse(dataObject.DownloadId);
            _progress = dataObject.Progress;
            // Any integer can be cast, including one that no DownloadState member has.
            _state = (DownloadState)dataObject.DownloadState;
            Duration = dataObject.MediaDuration;
            // The time stamp is stored as ticks. For example, 0 gives DateTime.MinValue.
            TimeStamp = new DateTime(dataObject.TimeStamp);
            _size = dataObject.DownloadSize;
            // Backing fields are set directly, so no PropertyChanged is raised while the item is
            // being built.
            _name = dataObject.DownloadName;
            FrameSize = dataObject.FrameSize;
            ConversionProfile = dataObject.ConversionProfile;
            DownloadTask = dataObject.DownloadTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DownloadStateEventArgs> RaiseSetStatus;

        public Guid Id { get; private set; }

        public MediaInfo MediaInfo { get; set; }

        public DownloadTask DownloadTask { get; set; }

        public ConversionProfile ConversionProfile { get; set; }

        public int Duration { get; set; }

        public DateTime TimeStamp { get; set; }

        public string FrameSize { get; set; }

        public bool MarkedForDeletion { get; set; }

        public string Name
        {
            get => _name;
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public DownloadState State
        {
            get => _state;
            set { _state = value; RaisePropertyChanged("State"); }
        }

        public int Progress
        {
            get => _progress;
            set { _progress = value; RaisePropertyChanged("Progress"); }
        }

        public long Size
        {
            get => _size;
            set { _size = value; RaisePropertyChanged("Size"); }
        }

        /// <summary>
        /// Busy items hold one of the simultaneous download slots.
        /// </summary>
        public bool IsBusy => State == DownloadState.Starting || State == DownloadState.Processing || State == DownloadState.Downloading || State == DownloadState.Recording;

        /// <summary>
        /// A download that is not busy reports 0, even if its task still holds a last speed.
        /// </summary>
        public virtual long Speed => IsBusy && DownloadTask != null ? DownloadTask.DownloadSpeed : 0;

        public virtual long SecondsRemains => IsBusy && DownloadTask != null ? DownloadTask.SecondsRemains : 0;

        public virtual string FileNameFormat => ConversionProfile?.FormatName;

        public abstract void Start();

        public abstract bool UpdateAfterDeserialization();

        public abstract DataObject ToDataObject(bool cancelTasks = true);

        public virtual string GetDownloadStatus()
        {
            // For example, a download at 42 shows "42%", and any other state shows its enum name.
            return State == DownloadState.Downloading ? Progress + "%" : State.ToString();
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null sends the current state.
        /// </summary>
        protected void RaiseSetStatusEvent(DownloadStateEventArgs args)
        {
            RaiseSetStatus?.Invoke(this, args ?? new DownloadStateEventArgs(State));
        }

        /// <summary>
        /// Reads the value of the base property the reader stands on (old save format).
        /// </summary>
        public virtual void ReadJson(JsonTextReader jsonTextReader)
        {
            // The caller leaves the reader on a PropertyName token. An unknown name is ignored,
            // and its value token is left for the caller's loop to pass over.
            switch ((string)jsonTextReader.Value)
            {
                case "Id":
                    Id = Guid.Parse(jsonTextReader.ReadAsString());
                    break;
                case "Name":
                    _name = jsonTextReader.ReadAsString();
                    break;
                case "State":
                    _state = (DownloadState)jsonTextReader.ReadAsInt32().Value;
                    break;
                case "Progress":
                    _progress = jsonTextReader.ReadAsInt32().Value;
                    break;
                case "Duration":
                    Duration = jsonTextReader.ReadAsInt32().Value;
                    break;
                case "Size":
                    jsonTextReader.Read();
                    _size = (long)jsonTextReader.Value;
                    break;
                case "TimeStamp":
                    jsonTextReader.Read();
                    TimeStamp = new DateTime((long)jsonTextReader.Value);
                    break;
                case "FrameSize":
                    FrameSize = jsonTextReader.ReadAsString();
                    break;
                case "MediaInfo":
                    // The media info writes its type name first.
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    string typeName = jsonTextReader.ReadAsString();
                    // The media info type is resolved only inside the Rennonex.Downloader
                    // assembly.
                    MediaInfo = (MediaInfo)Activator.CreateInstance(Assembly.Load("Rennonex.Downloader").GetType(typeName));
                    MediaInfo.ReadJson(jsonTextReader);
                    break;
            }
        }

        /// <summary>
        /// Writes the base properties into the object the caller has opened.
        /// </summary>
        public virtual void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WritePropertyName("Id");
            // The id is stored as text so that Guid.Parse can restore it.
            jsonTextWriter.WriteValue(Id.ToString());
            jsonTextWriter.WritePropertyName("Name");
            jsonTextWriter.WriteValue(Name);
            jsonTextWriter.WritePropertyName("State");
            jsonTextWriter.WriteValue((int)State);
            jsonTextWriter.WritePropertyName("Progress");
            jsonTextWriter.WriteValue(Progress);
            jsonTextWriter.WritePropertyName("Duration");
            jsonTextWriter.WriteValue(Duration);
            jsonTextWriter.WritePropertyName("Size");
            jsonTextWriter.WriteValue(Size);
            jsonTextWriter.WritePropertyName("TimeStamp");
            // Ticks match the new DateTime(long) used when reading back.
            jsonTextWriter.WriteValue(TimeStamp.Ticks);
            jsonTextWriter.WritePropertyName("FrameSize");
            jsonTextWriter.WriteValue(FrameSize);
            if (MediaInfo != null)
            {
                jsonTextWriter.WritePropertyName("MediaInfo");
                MediaInfo.WriteJson(jsonTextWriter);
            }
        }
    }
}
