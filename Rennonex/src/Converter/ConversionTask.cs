using System;
using System.Collections.Generic;

namespace Rennonex.Converter
{
    /// <summary>
    /// Converts one file with a conversion profile in the background and reports progress and the
    /// end of the work through its events.
    /// </summary>
    public abstract class ConversionTask
    {
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<ConversionCompletedEventArgs> ConversionCompleted;

        public abstract void Convert(string inputFileName, ConversionProfile profile);

        public abstract void Cancel();

        protected void OnProgressChanged(int progressInPercent)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progressInPercent));
        }

        protected void OnConversionCompleted(ConversionCompletedEventArgs args)
        {
            ConversionCompleted?.Invoke(this, args);
        }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(int progressInPercent)
        {
            ProgressInPercent = progressInPercent;
        }

        public int ProgressInPercent { get; }
    }

    public class ConversionCompletedEventArgs : EventArgs
    {
        public ConversionCompletedEventArgs(Exception error, bool isCanceled)
        {
            Error = error;
            IsCanceled = isCanceled;
        }

        public Exception Error { get; }

        public bool IsCanceled { get; }

        public bool Succeeded => Error == null && !IsCanceled;
    }

    /// <summary>
    /// The video and audio files that a merge puts together into Output.
    /// </summary>
    public class FileMergeTaskParameters
    {
        public List<string> Input { get; set; } = new List<string>();

        public string Output { get; set; }
    }

    /// <summary>
    /// Raised when a conversion with hardware acceleration fails. HardwareAcceleration then marks
    /// it unsupported, so running the same conversion again goes without it.
    /// </summary>
    public class HardwareAccelerationException : Exception
    {
        public HardwareAccelerationException()
            : base("Hardware acceleration is not supported on this computer. The file is converted without it.")
        {
        }
    }

    public static class HardwareAcceleration
    {
        /// <summary>
        /// Becomes true once a conversion with hardware acceleration has failed in this session.
        /// </summary>
        public static bool NotSupportsHardwareAcceleration { get; internal set; }
    }
}
