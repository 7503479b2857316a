/*
 * Represents one subtitle track that is fetched as timed-text XML from a URL and turned into SRT
 * or WebVTT text. Download stores the XML in Raw and, given a media file name, writes an SRT file
 * beside it. GetFileName instead writes the converted text to a temporary file and caches that
 * path until DeleteSubtitleFileName removes it. Both paths need Raw filled first, and both
 * converters walk the XML one text element at a time, turning its start and dur seconds into cue
 * timestamps.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Rennonex.Common;
using System.Web;

namespace Rennonex.Downloader
{
    public class Subtitle
    {
        /// <summary>
        /// Path of the temporary file from GetFileName; while it is set, later calls return it
        /// whatever extension they ask for.
        /// </summary>
        private string _fileName;
        public bool Use { get; set; }
        public string Url { get; private set; }
        public string LanguageCode { get; private set; }
        public string LanguageName { get; set; }

        /// <summary>
        /// Timed-text XML as last fetched by Download; it stays null until then, and both
        /// converters read it.
        /// </summary>
        public string Raw { get; private set; }
        public string SrtFilename { get; private set; }

        public Subtitle(string url, string languageCode)
        {
            Url = url;
            LanguageCode = languageCode;
        }

        /// <summary>
        /// Used for a subtitle already on disk: Url, LanguageCode and Raw stay null, so ToString
        /// returns null.
        /// </summary>
        public Subtitle(string srtFilename)
        {
            SrtFilename = srtFilename;
        }

        public override string ToString()
        {
            return LanguageCode;
        }

        public void Download(string filename)
        {
            // Any failure in fetching, converting or writing is caught and dropped, so Raw and
            // SrtFilename keep whatever was assigned before the failure.
            try
            {
                // Raw is stored before the file name check, so an empty name fetches the XML
                // without writing anything.
                this.Raw = HttpUtil.Instance.GetDataSync(Url, "text/xml");
                 if (String.IsNullOrEmpty(filename)) return;

                string caption = ConvertXmlToSrtSubtitles(Raw);
                // Path.ChangeExtension adds the dot and replaces the old extension, so movie.mp4
                // with code en becomes movie.en.srt.
                this.SrtFilename = Path.ChangeExtension(filename, LanguageCode + ".srt");
                File.WriteAllText(this.SrtFilename, caption, System.Text.Encoding.UTF8);
            }
            catch
            {
            }
        }

        public string GetFileName(string extension)
        {
            // The cached path wins; otherwise only ".srt" and ".vtt", in any letter case, create a
            // file, and any other extension leaves _fileName null and returns null.
            if (!String.IsNullOrEmpty(_fileName)) return _fileName;
            extension = extension.ToLowerInvariant();
            switch (extension)
            {
                case ".srt":
                    string caption = ConvertXmlToSrtSubtitles(Raw);
                    _fileName = FileSystemUtil.GetTempFileName(extension);
                    File.WriteAllText(_fileName, caption, System.Text.Encoding.UTF8);
                    break;
                case ".vtt":
                    caption = ConvertXmlToVttSubtitles(Raw);
                    _fileName = FileSystemUtil.GetTempFileName(extension);
                    File.WriteAllText(_fileName, caption, System.Text.Encoding.UTF8);
                    break;
            }
            return _fileName;
        }

        public void DeleteSubtitleFileName()
        {
            // Clearing the path makes the next GetFileName write a fresh file, which is also the
            // way to get a different format.
            FileSystemUtil.SafeDeleteFile(_fileName);
            _fileName = null;
        }

        private string ConvertXmlToSrtSubtitles(string xmlData)
        {
            int subtitleIndex;
            int xmlPosition;

            string result;
            string textElement;
            string text;
            string start, duration;
            double startInMilliseconds = 0, endInMilliseconds = 0;
            TimeSpan startTime, endTime;
            string startTimestamp,endTimestamp;

            subtitleIndex = 1;
            result = string.Empty;
            // The loop takes the chunk after one "<text " marker up to the next, then resumes the
            // search just past that chunk, stopping when no chunk is left.
            textElement = xmlData.JustAfter("<text ", "<text ");
            while (!string.IsNullOrEmpty(textElement))
            {
                xmlPosition = xmlData.IndexOf(textElement) + textElement.Length;
                try
                {
                    start = textElement.JustAfter("start=\"", "\"");
                    // Seconds become milliseconds; a fraction is padded or cut to three digits, so
                    // "12.5" gives 12000 + 500 = 12500 and "3.14159" gives 3000 + 141 = 3141.
                    if (start.IndexOf(".") == -1)
                        startInMilliseconds = Convert.ToDouble(start) * 1000d;
                    else
                    {
                        string[] startSplit = start.Split(Convert.ToChar("."));
                        startInMilliseconds = Convert.ToDouble(startSplit[0]) * 1000d + Convert.ToDouble(startSplit[1].PadRight(3, '0').Substring(0, 3));
                    }

                    duration = textElement.JustAfter("dur=\"", "\"");
                    if (duration != null) duration = duration.Replace(">", "");
                    else duration = string.Empty;
                    if (duration.IndexOf(".") == -1)
                        endInMilliseconds = startInMilliseconds +  Convert.ToDouble(duration) * 1000d;
                    else
                    {
                        string[] durationSplit = duration.Split(Convert.ToChar("."));
                        endInMilliseconds = startInMilliseconds + Convert.ToDouble(durationSplit[0]) * 1000d + Convert.ToDouble(durationSplit[1].PadRight(3, '0').Substring(0, 3));
                    }

                    // The cue text is everything between the element's first ">" and "</text>".
                    text = HttpUtility.HtmlDecode(textElement.JustAfter(">", "</text>"));
                    // Decoding twice also resolves doubly escaped entities, so "&amp;#39;" ends up
                    // as an apostrophe.
                    text = HttpUtility.HtmlDecode(text);
                    startTime = TimeSpan.FromMilliseconds(startInMilliseconds);
                    endTime = TimeSpan.FromMilliseconds(endInMilliseconds);

                    // SRT puts a comma before the milliseconds; hh shows only the hours part of
                    // the TimeSpan, so whole days are not shown, and 3723500 ms gives
                    // 01:02:03,500.
                    startTimestamp = startTime.ToString(@"hh\:mm\:ss\,fff");
                    endTimestamp = endTime.ToString(@"hh\:mm\:ss\,fff");

                    // Each cue is its number, the timing line, the text and a blank line.
                    result = result + subtitleIndex + Environment.NewLine + startTimestamp + " --> " + endTimestamp + Environment.NewLine + text + Environment.NewLine + Environment.NewLine;
                    // The index only grows for cues that parsed, so a skipped element leaves no
                    // gap in the numbering.
                    subtitleIndex++;
                }
                catch
                {
                }
                textElement = xmlData.JustAfter(xmlPosition, "<text ", "<text ");
            }

            // Input with no parsable text elements yields an empty string.
            return result;
        }

        /// <summary>
        /// Same parsing as the SRT converter, but with a WEBVTT header and a dot before the milliseconds.
        /// </summary>
        private string ConvertXmlToVttSubtitles(string xmlData)
        {
            int subtitleIndex;
            int xmlPosition;

            string result;
            string textElement;
            string text;
            string start, duration;
            double startInMilliseconds = 0, endInMilliseconds = 0;
            TimeSpan startTime, endTime;
            string startTimestamp, endTimestamp;

            subtitleIndex = 1;
            // The WEBVTT line and a Language line, followed by a blank line, come before the first
            // cue.
            result = "WEBVTT" + Environment.NewLine;
            result = result + "Language: " + this.LanguageCode + Environment.NewLine + Environment.NewLine;
            textElement = xmlData.JustAfter("<text ", "<text ");
            while (!string.IsNullOrEmpty(textElement))
            {
                xmlPosition = xmlData.IndexOf(textElement) + textElement.Length;
                try
                {
                    start = textElement.JustAfter("start=\"", "\"");
                    if (start.IndexOf(".") == -1)
                        startInMilliseconds = Convert.ToDouble(start) * 1000d;
                    else
                    {
                        string[] startSplit = start.Split(Convert.ToChar("."));
                        startInMilliseconds = Convert.ToDouble(startSplit[0]) * 1000d + Convert.ToDouble(startSplit[1].PadRight(3, '0').Substring(0, 3));
                    }

                    // Here Replace runs without the null check of the SRT path; any exception
                    // raised while reading a cue is caught below and that cue is left out.
                    duration = textElement.JustAfter("dur=\"", "\"").Replace(">", "");
                    if (duration.IndexOf(".") == -1)
                        endInMilliseconds = Convert.ToDouble(duration) * 1000d + startInMilliseconds;
                    else
                    {
                        string[] durationSplit = duration.Split(Convert.ToChar("."));
                        endInMilliseconds = Convert.ToDouble(durationSplit[0]) * 1000d + Convert.ToDouble(durationSplit[1].PadRight(3, '0').Substring(0, 3)) +startInMilliseconds;
                    }

                    text = HttpUtility.HtmlDecode(textElement.JustAfter(">", "</text>"));
                    text = HttpUtility.HtmlDecode(text);

                    startTime = TimeSpan.FromMilliseconds(startInMilliseconds);
                        endTime = TimeSpan.FromMilliseconds(endInMilliseconds);
                        // WebVTT times carry the hours and a dot before the milliseconds, for
                        // example 01:02:03.500.
                        startTimestamp = startTime.ToString(@"hh\:mm\:ss\.fff");
                        endTimestamp = endTime.ToString(@"hh\:mm\:ss\.fff");

                    result = result + subtitleIndex + Environment.NewLine + startTimestamp + " --> " + endTimestamp + Environment.NewLine + text + Environment.NewLine + Environment.NewLine;
                    subtitleIndex++;
                }
                catch
                {
                }
                textElement = xmlData.JustAfter(xmlPosition, "<text ", "<text ");
            }

            // The header is returned even when no cue parsed.
            return result;
        }
    }
}
