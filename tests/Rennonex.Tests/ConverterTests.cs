using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Rennonex.Converter;
using Rennonex.Downloader;
using Rennonex.License;
using wyDay.TurboActivate;
using Xunit;

namespace Rennonex.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// One fixed folder is shared by every test in the class; the static constructor points
        /// Settings there once.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "RennonexConverterTests");

        static ConverterTests()
        {
            Directory.CreateDirectory(Folder);
            Settings.FilePath = Path.Combine(Folder, "settings.json");
        }

        [Fact]
        public void AudioOnlyConversionWithFfmpegMakesTheMp3()
        {
            string input = Path.Combine(Folder, "tone.m4a");
            string output = Path.Combine(Folder, "tone.mp3");
            // Deleting the output first keeps a file from an earlier run from passing the length
            // check.
            File.Delete(output);
            // The lavfi sine source makes a 3-second 440 Hz tone, so no media file is needed on
            // disk.
            Ffmpeg("-f lavfi -i sine=frequency=440:duration=3 -c:a aac \"" + input + "\"");

            ManualResetEvent reached100 = new ManualResetEvent(false);
            FfmpegWrapper wrapper = new FfmpegWrapper();
            wrapper.ProgressChanged += (sender, args) => { if (args.ProgressInPercent == 100) reached100.Set(); };

            Run(wrapper, input, new Mp3ConversionProfile { OutputFileName = output });

            Assert.True(new FileInfo(output).Length > 0);
            // Progress comes from ffmpeg's time= against the input's duration.
            Assert.True(reached100.WaitOne(5000));
        }

        [Fact]
        public void MergePutsVideoAudioAndSubtitlesIntoOneFile()
        {
            string video = Path.Combine(Folder, "video.mp4"), audio = Path.Combine(Folder, "audio.m4a");
            string srt = Path.Combine(Folder, "captions.en.srt"), output = Path.Combine(Folder, "merged.mp4");
            File.Delete(output);
            Ffmpeg("-f lavfi -i testsrc=size=320x240:duration=2 -c:v libx264 \"" + video + "\"");
            Ffmpeg("-f lavfi -i sine=duration=2 -c:a aac \"" + audio + "\"");
            // A single cue from 0 to 1 second, enough for a subtitle stream to be embedded.
            File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:01,000\nHello\n\n");
            MergeProfile profile = new MergeProfile
            {
                MergeParameters = new FileMergeTaskParameters { Input = { video, audio }, Output = output },
                Subtitles = { new Subtitle(srt) },
                EmbedSubtitles = true
            };

            FfmpegWrapper wrapper = Run(new FfmpegWrapper(), video, profile);

            // The merge profile takes its output name from the merge parameters.
            Assert.Equal(output, profile.OutputFileName);
            Assert.Equal("320x240", wrapper.VideoSize);
            Process probe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + output + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // ffprobe lists the streams in file order: video, audio, then the embedded subtitle.
            Assert.Equal(new[] { "video", "audio", "subtitle" }, probe.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void FailedConversionReportsTheError()
        {
            ConversionCompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            FfmpegWrapper wrapper = new FfmpegWrapper();
            wrapper.ConversionCompleted += (sender, args) => { completed = args; done.Set(); };

            // The input does not exist. The failure must arrive as a ConversionCompleted with
            // Succeeded false, not as an exception from Convert.
            wrapper.Convert(Path.Combine(Folder, "missing.m4a"), new Mp3ConversionProfile { OutputFileName = Path.Combine(Folder, "missing.mp3") });

            Assert.True(done.WaitOne(60000));
            Assert.False(completed.Succeeded);
            Assert.NotNull(completed.Error);
        }

        private static void Ffmpeg(string arguments)
        {
            // -y overwrites earlier files and -v error quiets ffmpeg; the exit code is not
            // checked.
            Process.Start(new ProcessStartInfo("ffmpeg", "-y -v error " + arguments) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Subscribes before Convert so a fast completion is not missed. Waits up to 60 seconds and
        /// shows ffmpeg's error message if the conversion fails.
        /// </summary>
        private static FfmpegWrapper Run(FfmpegWrapper wrapper, string input, ConversionProfile profile)
        {
            ConversionCompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            wrapper.ConversionCompleted += (sender, args) => { completed = args; done.Set(); };
            wrapper.Convert(input, profile);
            Assert.True(done.WaitOne(60000));
            Assert.True(completed.Succeeded, completed.Error?.Message);
            return wrapper;
        }

        [Fact]
        public void ProfileEqualsOnlyItsOwnExtension()
        {
            // Equals with a string compares it against the profile's extension.
            Assert.True(new Mp3ConversionProfile().Equals("mp3"));
            Assert.False(new Mp3ConversionProfile().Equals("m4a"));
        }

        [Fact]
        public void ProductKeyActivationIsRefusedAndTheProgramStaysFree()
        {
            // The calls of LicenseWindow's product key path.
            Assert.ThrowsAny<TurboActivateException>(() =>
            {
                LicenseHelper.TurboActivate.CheckAndSavePKey("ABCD-EFGH-IJKL-MNOP", TA_Flags.TA_SYSTEM);
                LicenseHelper.TurboActivate.Activate(null);
            });
            LicenseHelper.CheckGenuineness();

            // After a refused key the program is neither genuine nor expired, and its title ends
            // in " Free".
            Assert.False(LicenseHelper.IsGenuine);
            Assert.False(LicenseHelper.IsExpired);
            Assert.EndsWith(" Free", LicenseHelper.GetAppTitle(false));
        }
    }
}
