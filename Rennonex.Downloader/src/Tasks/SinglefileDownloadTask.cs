/*
 * Runs one file download on a background worker. Start resets the wait handle and hands the task
 * object to OnDoWork, which creates or reuses a core downloader, starts it and blocks until
 * OnDownloaderStateChanged sets the handle. That handler maps downloader states to task states and
 * notifications, and starts or stops a timer that copies downloader progress into Progress. The
 * statistics properties read through to the downloader and report zero while there is none. The
 * JSON methods save and restore the downloader's file name, state, creation ticks, remote file
 * info and segments, so UpdateAfterDeserialization can restart a partly downloaded file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Rennonex.Downloader.Core;
using ResourceLocation = Rennonex.Downloader.Core.ResourceLocation;

namespace Rennonex.Downloader.Tasks
{
	public sealed class SinglefileDownloadTask : DownloadTask
	{
		/// <summary>
		/// Set by Pause before pausing, so that the Paused handler reports Queued instead of
		/// Paused.
		/// </summary>
		private bool _enqueue;

		/// <summary>
		/// Created stopped; it runs only between the Working state and a paused or ending state.
		/// </summary>
		private readonly Timer _timer;

		/// <summary>
		/// Stays null until OnDoWork runs or ReadJson with a link finds segments, so every getter
		/// that reads it checks for null first.
		/// </summary>
		private Rennonex.Downloader.Core.Downloader _downloader;

		private SinglefileDownloadTaskObject _downloadTaskObject;

		/// <summary>
		/// Created signaled, so WaitForCompletion returns at once on a task that was never started.
		/// </summary>
		private readonly ManualResetEvent _waitHandle;

		/// <summary>
		/// Cleared by Start and set only by OnRunWorkerCompleted, for a run that failed without
		/// being cancelled.
		/// </summary>
		private Exception _error;

		public ManualResetEvent WaitHandle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _waitHandle;
			}
		}

		public Exception Error
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _error;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_error = value;
			}
		}

		public SinglefileDownloadTaskObject DownloadTaskObject
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _downloadTaskObject;
			}
		}

		/// <summary>
		/// Reads _downloader without a null check; the timer is started only from the Working state
		/// handler, which runs after the downloader exists.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Callback(object state)
		{
			SinglefileDownloadTask task = (SinglefileDownloadTask)state;
			task.Progress = (int)task._downloader.Progress;
		}

		/// <summary>
		/// The setter ignores writes because the value always comes from the downloader; the same
		/// holds for the three properties below.
		/// </summary>
		public override long BytesDownloadedTotal
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _downloader?.Transfered ?? 0L;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			protected set
			{
			}
		}

		public override long DownloadSpeed
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (_downloader == null)
				{
					return 0L;
				}
				return (long)_downloader.Rate;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			protected set
			{
			}
		}

		/// <summary>
		/// The cast drops the fraction of a second, so 90.7 seconds remaining reports as 90.
		/// </summary>
		public override long SecondsRemains
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (_downloader == null)
				{
					return 0L;
				}
				return (long)_downloader.Left.TotalSeconds;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			protected set
			{
			}
		}

		public override long BytesTotal
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _downloader?.FileSize ?? 0L;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			protected set
			{
			}
		}

		public SinglefileDownloadTask(IDownloadTaskObject downloadTaskObject)
		{
			// The cast throws InvalidCastException for any other IDownloadTaskObject
			// implementation.
			_downloadTaskObject = (SinglefileDownloadTaskObject)downloadTaskObject;
			base.Link = _downloadTaskObject.MediaLink;
			base.FileName = _downloadTaskObject.FileName;
			_timer = new Timer(Callback, this, Timeout.Infinite, Timeout.Infinite);
			_waitHandle = new ManualResetEvent(true);
		}

		private static string GetString(int id)
		{
			return (string)vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Start()
		{
			Error = null;
			// Reset must come before the worker starts, or a fast state change could set the
			// handle and this call would clear it again.
			WaitHandle.Reset();
			RunWorkerAsync(_downloadTaskObject);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Stop()
		{
			// Does nothing before a downloader exists.
			_downloader?.Stop();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Resume()
		{
			// Start reaches OnDoWork again, which reuses the existing downloader, so its segments
			// carry over.
			Start();
			base.PausedByNetworkState = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Pause(bool enqueue = false)
		{
			_enqueue = enqueue;
			_downloader?.Pause();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ReadJson(JsonTextReader jsonTextReader)
		{
			List<Segment> segments = null;
			while (jsonTextReader.Read())
			{
				if (jsonTextReader.TokenType == JsonToken.EndObject)
				{
					break;
				}
				if (jsonTextReader.TokenType != JsonToken.PropertyName)
				{
					continue;
				}
				string propertyName = (string)jsonTextReader.Value;
				// Only Id and FileName are applied to the task here; the other branches still read
				// their values so the reader moves past them to this object's EndObject.
				if (propertyName == GetString(12538))
				{
					base.Id = Guid.Parse(jsonTextReader.ReadAsString());
				}
				else if (propertyName == GetString(2108))
				{
					base.FileName = jsonTextReader.ReadAsString();
				}
				else if (propertyName == GetString(12692))
				{
					byte state = (byte)jsonTextReader.ReadAsInt32().Value;
				}
				else if (propertyName == GetString(12706))
				{
					// The ticks are read as a raw token because the boxed integer must be cast to
					// long, matching the Ticks value WriteJson writes.
					jsonTextReader.Read();
					DateTime createdDateTime = new DateTime((long)jsonTextReader.Value);
				}
				else if (propertyName == GetString(12740))
				{
					// The two reads step over the nested object's start and its first property
					// name, so the next string read is the type name.
					jsonTextReader.Read();
					jsonTextReader.Read();
					string typeName = jsonTextReader.ReadAsString();
					// Type.GetType on the loaded assembly returns null for an unknown name, and
					// Activator.CreateInstance then throws ArgumentNullException.
					RemoteFileInfo remoteFileInfo = (RemoteFileInfo)Activator.CreateInstance(Assembly.Load(GetString(2150)).GetType(typeName));
					remoteFileInfo.ReadJson(jsonTextReader);
				}
				else if (propertyName == GetString(12772))
				{
					segments = new List<Segment>();
					while (jsonTextReader.Read())
					{
						if (jsonTextReader.TokenType == JsonToken.EndArray)
						{
							break;
						}
						// A segment is found by the same property name that WriteJson writes first
						// for a type name; the next string names the Segment type, and
						// segment.ReadJson continues from there.
						if (jsonTextReader.TokenType != JsonToken.PropertyName || !Equals(jsonTextReader.Value, GetString(2166)))
						{
							continue;
						}
						Segment segment = (Segment)Activator.CreateInstance(Type.GetType(jsonTextReader.ReadAsString()));
						segment.ReadJson(jsonTextReader);
						segments.Add(segment);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ReadJson(JsonTextReader jsonTextReader, MediaLink link)
		{
			// Defaults used when a property is missing: NeedToPrepare as the state and
			// DateTime.MinValue as the creation time.
			DownloaderState state = DownloaderState.NeedToPrepare;
			DateTime createdDateTime = DateTime.MinValue;
			RemoteFileInfo remoteFileInfo = null;
			List<Segment> segments = null;
			while (jsonTextReader.Read())
			{
				if (jsonTextReader.TokenType == JsonToken.EndObject)
				{
					break;
				}
				if (jsonTextReader.TokenType != JsonToken.PropertyName)
				{
					continue;
				}
				string propertyName = (string)jsonTextReader.Value;
				if (propertyName == GetString(12538))
				{
					base.Id = Guid.Parse(jsonTextReader.ReadAsString());
				}
				else if (propertyName == GetString(2108))
				{
					base.FileName = jsonTextReader.ReadAsString();
				}
				else if (propertyName == GetString(12692))
				{
					// The value passes through byte before the enum conversion, so 257 becomes 1;
					// a null token makes Value throw InvalidOperationException.
					state = (DownloaderState)(byte)jsonTextReader.ReadAsInt32().Value;
				}
				else if (propertyName == GetString(12706))
				{
					jsonTextReader.Read();
					createdDateTime = new DateTime((long)jsonTextReader.Value);
				}
				else if (propertyName == GetString(12740))
				{
					jsonTextReader.Read();
					jsonTextReader.Read();
					string typeName = jsonTextReader.ReadAsString();
					remoteFileInfo = (RemoteFileInfo)Activator.CreateInstance(Assembly.Load(GetString(2150)).GetType(typeName));
					remoteFileInfo.ReadJson(jsonTextReader);
				}
				else if (propertyName == GetString(12772))
				{
					segments = new List<Segment>();
					while (jsonTextReader.Read())
					{
						if (jsonTextReader.TokenType == JsonToken.EndArray)
						{
							break;
						}
						if (jsonTextReader.TokenType != JsonToken.PropertyName || !Equals(jsonTextReader.Value, GetString(2166)))
						{
							continue;
						}
						Segment segment = (Segment)Activator.CreateInstance(Type.GetType(jsonTextReader.ReadAsString()));
						segment.ReadJson(jsonTextReader);
						segments.Add(segment);
					}
				}
			}
			base.Link = link;
			// Without saved segments no downloader is built, so BytesDownloadedTotal stays 0 and
			// UpdateAfterDeserialization will not restart the task.
			if (segments == null)
			{
				return;
			}
			// Unlike OnDoWork, this rebuilds the downloader from the saved segments, state, remote
			// info and creation time so the download can continue where it stopped.
			_downloader = new Rennonex.Downloader.Core.Downloader(ResourceLocation.FromUrl(base.Link.Url), null, base.FileName, segments, state, remoteFileInfo, 5, createdDateTime);
			_downloader.StateChanged += new EventHandler(OnDownloaderStateChanged);
			_downloader.InfoReceived += new EventHandler(OnDownloaderInfoReceived);
			DownloadManager.Instance.Add(_downloader, false);
			// Set once so a restored task shows its saved progress before the timer first runs.
			Progress = (int)_downloader.Progress;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void WriteJson(JsonTextWriter jsonTextWriter)
		{
			jsonTextWriter.WriteStartObject();
			jsonTextWriter.WritePropertyName(GetString(2166));
			// The type name goes first so a reader can choose the task class before reading the
			// rest.
			jsonTextWriter.WriteValue(GetType().ToString());
			jsonTextWriter.WritePropertyName(GetString(12538));
			jsonTextWriter.WriteValue(base.Id.ToString());
			// A task that never got a downloader saves only its type and Id.
			if (_downloader != null)
			{
				jsonTextWriter.WritePropertyName(GetString(2108));
				jsonTextWriter.WriteValue(_downloadTaskObject.FileName);
				jsonTextWriter.WritePropertyName(GetString(12692));
				jsonTextWriter.WriteValue(_downloader.State);
				jsonTextWriter.WritePropertyName(GetString(12706));
				jsonTextWriter.WriteValue(_downloader.CreatedDateTime.Ticks);
				if (_downloader.RemoteFileInfo != null)
				{
					jsonTextWriter.WritePropertyName(GetString(12740));
					_downloader.RemoteFileInfo.WriteJson(jsonTextWriter);
				}
				jsonTextWriter.WritePropertyName(GetString(12772));
				jsonTextWriter.WriteStartArray();
				foreach (Segment segment in _downloader.Segments)
				{
					segment.WriteJson(jsonTextWriter);
				}
				jsonTextWriter.WriteEndArray();
			}
			jsonTextWriter.WriteEndObject();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void UpdateAfterDeserialization()
		{
			if (base.Link == null || string.IsNullOrEmpty(base.FileName) || BytesDownloadedTotal <= 0)
			{
				return;
			}
			// The byte count is passed only when the file still exists: 4096 downloaded bytes with
			// the file present gives 4096, and with the file deleted gives 0.
			_downloadTaskObject = new SinglefileDownloadTaskObject((MediaLink)base.Link, base.FileName, File.Exists(base.FileName) ? BytesDownloadedTotal : 0L);
			Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void WaitForCompletion(int timeout = -1)
		{
			// The default of -1 waits without limit; because pausing sets the handle, this also
			// returns on pause.
			WaitHandle.WaitOne(timeout);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnDoWork(DoWorkEventArgs e)
		{
			SinglefileDownloadTaskObject singlefileDownloadTaskObject = (SinglefileDownloadTaskObject)e.Argument;
			MediaLink mediaLink = singlefileDownloadTaskObject.MediaLink;
			if (mediaLink == null)
			{
				throw new ArgumentNullException(GetString(12792), GetString(12814));
			}
			// The link is refreshed before its URL is read, but an existing downloader keeps the
			// URL it was built with.
			mediaLink.UpdateLink();
			base.Link = mediaLink;
			FileName = singlefileDownloadTaskObject.FileName;
			// Handlers are attached only when the downloader is created, so resuming never
			// subscribes them twice.
			if (_downloader == null)
			{
				_downloader = new Rennonex.Downloader.Core.Downloader(ResourceLocation.FromUrl(mediaLink.Url), null, base.FileName, 5);
				_downloader.StateChanged += new EventHandler(OnDownloaderStateChanged);
				_downloader.InfoReceived += new EventHandler(OnDownloaderInfoReceived);
				DownloadManager.Instance.Add(_downloader, false);
			}
			_downloader.Start();
			// Blocks the worker thread until the state handler sets the handle on Paused, Ended,
			// EndedWithError or Canceled. Only then does OnRunWorkerCompleted run, so a pause also
			// completes the worker; it does so as a cancelled run, which keeps Progress.
			WaitHandle.WaitOne();
			// Every state but Ended counts as cancelled, including EndedWithError and Paused.
			e.Cancel = _downloader.State != DownloaderState.Ended;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDownloaderInfoReceived(object sender, EventArgs eventArgs)
		{
			MediaLink mediaLink = _downloadTaskObject.MediaLink;
			// The length is filled from the remote file info only while it is still unknown, that
			// is 0.
			if (mediaLink.Length == 0L)
			{
				mediaLink.Length = _downloader.RemoteFileInfo.FileSize;
			}
			RaisePropertyChanged(GetString(12854));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDownloaderStateChanged(object sender, EventArgs eventArgs)
		{
			Rennonex.Downloader.Core.Downloader downloader = (Rennonex.Downloader.Core.Downloader)sender;
			// In each terminal or paused case the handle is set first, which releases OnDoWork;
			// Pausing does nothing and waits for Paused.
			switch (downloader.State)
			{
			case DownloaderState.Working:
				NotifyDownloadStateChanged(DownloadState.Downloading);
				// Progress polling starts immediately and repeats every two seconds. Every state
				// that ends or pauses the work stops it with Timeout.Infinite.
				_timer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(2.0));
				break;
			case DownloaderState.Pausing:
				break;
			case DownloaderState.Paused:
				WaitHandle.Set();
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
				NotifyDownloadStateChanged(_enqueue ? DownloadState.Queued : DownloadState.Paused);
				break;
			case DownloaderState.Ended:
				WaitHandle.Set();
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
				NotifyDownloadFinished(new DownloadFinishedEventArgs(DownloadState.Completed));
				break;
			case DownloaderState.EndedWithError:
				WaitHandle.Set();
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
				// Every downloader failure is reported as Unknown, with the downloader's last
				// error attached.
				NotifyDownloadError(new DownloadErrorEventArgs(Rennonex.Downloader.DownloadError.Unknown, downloader.LastError));
				NotifyDownloadStateChanged(DownloadState.Error);
				break;
			case DownloaderState.Canceled:
				WaitHandle.Set();
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
				NotifyDownloadStateChanged(DownloadState.Cancelled);
				break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			base.OnRunWorkerCompleted(e);
			// A cancelled run, pause included, leaves Progress and Error unchanged; only a run
			// that reached Ended without an exception sets Progress to 100.
			if (e.Cancelled)
			{
				return;
			}
			if (e.Error != null)
			{
				Error = e.Error;
				return;
			}
			Progress = 100;
		}
	}
}
