using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Rennonex.Converter
{
    /// <summary>
    /// Runs ffmpeg for a conversion profile. Progress is the time ffmpeg has reached against the
    /// duration of the input, both read from its output.
    /// </summary>
    public class FfmpegWrapper : ConversionTask
    {
        /// <summary>
        /// Matches e.g. "Duration: 00:03:25.48" as hours, minutes and seconds with a fraction.
        /// </summary>
        private static readonly Regex DurationRegex = new Regex(@"Duration: (\d+):(\d\d):(\d\d(?:\.\d+)?)");
        private static readonly Regex TimeRegex = new Regex(@"time=(\d+):(\d\d):(\d\d(?:\.\d+)?)");
        /// <summary>
        /// The word boundaries and the 2-to-5 digit counts keep other numbers on the line from
        /// matching as a size.
        /// </summary>
        private static readonly Regex VideoSizeRegex = new Regex(@"Video: .*?\b(\d{2,5}x\d{2,5})\b");

        private Process _process;
        private bool _canceled;

        /// <summary>ffmpeg.exe beside the program on Windows, otherwise the ffmpeg on the PATH.</summary>
        public static string FfmpegPath { get; set; } = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"))
            ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe")
            : "ffmpeg";

        public ConversionProfile ConversionProfile { get; private set; }

        /// <summary>The frame size ffmpeg reports, e.g. "1280x720"; null for audio.</summary>
        public string VideoSize { get; private set; }

        public override void Convert(string inputFileName, ConversionProfile profile)
        {
            profile.InputFileName = inputFileName;
            ConversionProfile = profile;
            Convert();
        }

        /// <summary>
        /// Runs the current profile (again), e.g. after a failure with hardware acceleration.
        /// </summary>
        public void Convert()
        {
            // Hardware encoding is tried only when it is enabled, has not failed in this session,
            // and the profile supports it.
            bool useHardwareAcceleration = Settings.Instance.EnableHardwareAcceleration == true
                && !HardwareAcceleration.NotSupportsHardwareAcceleration
                && ConversionProfile.CanUseHardwareAcceleration;

            // Reset so a rerun after a cancel can complete normally.
            _canceled = false;

            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (sender, args) => args.Result = RunFfmpeg(worker, ConversionProfile.GetArguments(useHardwareAcceleration));
            // BackgroundWorker raises this on the thread that started it when that thread has a
            // synchronization context, such as the UI thread.
            worker.ProgressChanged += (sender, args) => OnProgressChanged(args.ProgressPercentage);
            worker.RunWorkerCompleted += (sender, args) =>
            {
                Exception error = args.Error;

                // A non-null result is ffmpeg's failure message. A killed process also fails, so a
                // cancel is checked first.
                if (error == null && !_canceled && args.Result != null)
                {
                    if (useHardwareAcceleration)
                    {
                        // Marked for the whole session, so the next Convert runs without hardware
                        // encoding.
                        HardwareAcceleration.NotSupportsHardwareAcceleration = true;
                        error = new HardwareAccelerationException();
                    }
                    else
                    {
                        error = new Exception((string) args.Result);
                    }
                }

                // A canceled run reports no error, even though ffmpeg failed because it was
                // killed.
                OnConversionCompleted(new ConversionCompletedEventArgs(_canceled ? null : error, _canceled));
            };
            worker.RunWorkerAsync();
        }

        public override void Cancel()
        {
            _canceled = true;

            try
            {
                // Killing ffmpeg ends the read loop, so the worker finishes and reports the
                // cancel.
                _process?.Kill();
            }
            catch (InvalidOperationException)
            {
                // Not started yet or already ended.
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when ffmpeg succeeded, otherwise its last message.
        /// </summary>
        private string RunFfmpeg(BackgroundWorker worker, string arguments)
        {
            // -nostdin keeps ffmpeg from waiting on input, -y overwrites an existing output
            // without asking, and -hide_banner shortens the output that is parsed. Only stderr is
            // redirected, since ffmpeg writes progress and errors there.
            ProcessStartInfo startInfo = new ProcessStartInfo(FfmpegPath, "-hide_banner -nostdin -y " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using (_process = Process.Start(startInfo))
            {
                double duration = 0;
                // Starts at -1 so the first percent is reported, even when it is 0.
                int progress = -1;
                string line, lastLine = null;

                // ffmpeg ends its progress lines with \r, which ReadLine also takes as a line end.
                while ((line = _process.StandardError.ReadLine()) != null)
                {
                    Match match;

                    // The first Duration found is kept; later matches are ignored.
                    if (duration == 0 && (match = DurationRegex.Match(line)).Success)
                    {
                        duration = ToSeconds(match);
                    }
                    else if ((match = VideoSizeRegex.Match(line)).Success)
                    {
                        VideoSize = match.Groups[1].Value;
                    }
                    else if (duration > 0 && (match = TimeRegex.Match(line)).Success)
                    {
                        // At 00:01:30 of a 300-second input, 90 * 100 / 300 = 30 percent. Min caps
                        // times past the duration at 100.
                        int percent = (int) Math.Min(100, ToSeconds(match) * 100 / duration);

                        // Reported only when the whole percent changes, to limit progress events.
                        if (percent != progress)
                            worker.ReportProgress(progress = percent);
                    }

                    // Kept so a failed run can report ffmpeg's last message.
                    if (!string.IsNullOrWhiteSpace(line))
                        lastLine = line.Trim();
                }

                // Waits so ExitCode is available once the output has ended.
                _process.WaitForExit();

                return _process.ExitCode == 0 ? null : lastLine ?? "ffmpeg exited with code " + _process.ExitCode;
            }
        }

        private static double ToSeconds(Match match)
        {
            // 01:02:03.5 gives 3600 + 120 + 3.5 = 3723.5 seconds. The invariant culture reads the
            // dot as the decimal separator.
            return int.Parse(match.Groups[1].Value) * 3600
                + int.Parse(match.Groups[2].Value) * 60
                + double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
        }
    }
}
