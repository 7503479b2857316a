/*
 * Sends automated tickets to an OpenSupports HTTP API as hand-built multipart/form-data POST
 * requests. PostTicket logs in once to get a user token, which is kept in a static field and so
 * shared by all instances. It then skips any ticket whose title this instance posted less than a
 * minute ago. Each request gets a fresh boundary stored in a field that every private writer
 * method reads, so the boundary must be set before any part is written. Errors while reading the
 * response are swallowed, so callers get no failure signal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Rennonex.Common.Reporting.OpenSupports
{
	public class OpenSupportsClient
	{
		public const string UserEmail = "automated@opensupports.example";

		/// <summary>
		/// When true, PostTicket returns at once; being static, it silences every instance.
		/// </summary>
		public static bool Ignore { get; set; }

		private readonly Encoding _encoding;
		/// <summary>
		/// Maps a ticket title to the time this instance last sent it, used to drop repeats of that
		/// title within one minute.
		/// </summary>
		private readonly Dictionary<string, DateTime> _timestamps;

		/// <summary>
		/// Boundary of the request being built; WriteBoundary reads it, so Login and PostTicket
		/// reset it before writing a body.
		/// </summary>
		private string _boundary;
		/// <summary>
		/// Token from a successful login; static, so one login serves every instance, and null
		/// means PostTicket must log in first.
		/// </summary>
		private static string _userToken;


		public OpenSupportsClient()
		{
			_encoding = Encoding.UTF8;
			_timestamps = new Dictionary<string, DateTime>();
		}

        /// <summary>
        /// Logins to OpenSupports API.
        /// </summary>
        private bool Login()
        {
            bool success = false;

            // Dashes plus the current tick count in hex, so each request gets a different
            // boundary.
            _boundary = "----------" + (DateTime.Now.Ticks.ToString("x"));
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://opensupports.example/api/user/login");
            webRequest.Headers.Clear();
            webRequest.ContentType = "multipart/form-data; boundary=" + _boundary;
            webRequest.KeepAlive = true;
            webRequest.AllowAutoRedirect = true;
            webRequest.Method = "POST";
            webRequest.Accept = "application/json";

            Stream requestStream = webRequest.GetRequestStream();
            try
            {
                WriteParameter(requestStream, "firstName", "Admin");
                WriteParameter(requestStream, "email", UserEmail);
                WriteParameter(requestStream, "reason", "admin auto");
                WriteParameter(requestStream, "lastName", "Admin");
                WriteParameter(requestStream, "origin", "system");
                // The closing boundary ends the body, marking where the last part stops.
                WriteBoundary(requestStream, true);
            }
            finally
            {
                if (requestStream != null)
                {
                    requestStream.Dispose();
                }
            }

            try
            {
                using (Stream responseStream = webRequest.GetResponse().GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (StreamReader responseReader = new StreamReader(responseStream))
                        {
                            JObject data = JObject.Parse(responseReader.ReadToEnd());
                            // Only a true found flag counts as success; otherwise the token stays
                            // null and the next PostTicket tries to log in again.
                            if ((bool)data["found"])
                            {
                                _userToken = data["data"]["token"].ToString();
                                success = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return success;
        }

		/// <summary>
		/// Posts the ticket to Open Supports.
		/// </summary>
		public void PostTicket(OpenSupportsTicket ticket)
		{
			if (Ignore)
			{
				return;
			}

			// Login runs only while no token is held; if it fails, the ticket is dropped silently.
			if (_userToken == null && !Login())
			{
				return;
			}

			// A title sent less than one minute ago is skipped: if it was sent at time t, a repeat
			// at t+40 s is dropped and one at t+65 s goes out.
			if (_timestamps.ContainsKey(ticket.Title))
			{
				DateTime timestamp = _timestamps[ticket.Title];
				DateTime now = DateTime.Now;
				if (now.Subtract(timestamp) < TimeSpan.FromMinutes(1))
				{
					return;
				}
			}

			_boundary = "----------" + (DateTime.Now.Ticks.ToString("x"));
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://opensupports.example/api/tickets/new");
			webRequest.Headers.Clear();
			webRequest.ContentType = "multipart/form-data; boundary=" + _boundary;
			webRequest.KeepAlive = true;
			webRequest.AllowAutoRedirect = true;
			webRequest.Method = "POST";
			webRequest.Accept = "application/json";

			// Converts line breaks to HTML breaks and changes the caller's ticket; the platform
			// newline is replaced first, so on Windows "a\r\nb" becomes "a<br/>b" rather than
			// leaving a stray carriage return.
			ticket.Content = ticket.Content.Replace(Environment.NewLine, "<br/>").Replace("\n", "<br/>");

			Stream requestStream = webRequest.GetRequestStream();
			try
			{
				WriteParameter(requestStream, "email", ticket.Email);
				WriteParameter(requestStream, "title", ticket.Title);
				WriteParameter(requestStream, "name", "Automated Bug Report");
				WriteParameter(requestStream, "content", ticket.Content);
				WriteParameter(requestStream, "source", "system");
				WriteParameter(requestStream, "userToken", _userToken);
				WriteParameter(requestStream, "departmentId", ((int)ticket.DepartmentId).ToString());
				WriteParameter(requestStream, "system", "virgin");

				// Only automated bug report tickets carry the extra activity field.
				if (ticket.DepartmentId == OpenSupportsDepartments.AutomatedBugReports)
				{
					WriteParameter(requestStream, "activity", "system");
				}

				// The attachment is written only when present and non-empty, as a file part named
				// files[].
				if (ticket.Attachment != null && ticket.Attachment.Content.Length > 0)
				{
					WriteAttachment(requestStream, "files[]", ticket.Attachment.Content, ticket.Attachment.Name, ticket.Attachment.MimeType);
				}

				WriteBoundary(requestStream, true);
			}
			finally
			{
				if (requestStream != null)
				{
					requestStream.Dispose();
				}
			}

			try
			{
				using (Stream responseStream = webRequest.GetResponse().GetResponseStream())
				{
					if (responseStream == null)
					{
						return;
					}

					using (StreamReader responseReader = new StreamReader(responseStream))
					{
						responseReader.ReadToEnd();
					}
				}
			}
			catch
			{
				// ignored
			}

			// The timestamp is stored even when the response failed, so a failed send still blocks
			// repeats of the title for a minute.
			if (_timestamps.ContainsKey(ticket.Title))
			{
				_timestamps[ticket.Title] = DateTime.Now;
			}
			else
			{
				_timestamps.Add(ticket.Title, DateTime.Now);
			}
		}

		/// <summary>
		/// Encodes the text as UTF-8 and writes it as a plain form field.
		/// </summary>
		private void WriteParameter(Stream targetStream, string paramName, string paramValue)
		{
			byte[] valueBytes = _encoding.GetBytes(paramValue);
			WriteParameter(targetStream, paramName, valueBytes);
		}

		/// <summary>
		/// Each field is written as a boundary line, then a Content-Disposition header ending in a
		/// blank line, then the raw value, then CRLF before the next boundary.
		/// </summary>
		private void WriteParameter(Stream targetStream, string paramName, byte[] paramValue)
		{
			WriteBoundary(targetStream, false);
			WriteContentDispositionFormDataHeader(targetStream, paramName);

			targetStream.Write(paramValue, 0, paramValue.Length);

			WriteStringToStream(targetStream, "\r\n");
		}

		private void WriteStringToStream(Stream targetStream, string str)
		{
			byte[] buffer = _encoding.GetBytes(str);
			targetStream.Write(buffer, 0, buffer.Length);
		}

		private void WriteContentDispositionFormDataHeader(Stream targetStream, string name)
		{
			string headerStr = "Content-Disposition: form-data; name=\"" + name + "\"\r\n\r\n";
			WriteStringToStream(targetStream, headerStr);
		}

		private void WriteBoundary(Stream targetStream, bool isFinalBoundary)
		{
			// Inner boundaries are "--" + boundary + CRLF; the final one appends "--" and has no
			// trailing CRLF.
			string boundaryLine = (!isFinalBoundary) ? ("--" + _boundary + "\r\n") : ("--" + _boundary + "--");
			byte[] boundaryBuffer = _encoding.GetBytes(boundaryLine);

			targetStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
		}

		/// <summary>
		/// The file header adds filename and Content-Type lines, then the blank line that separates
		/// the headers from the bytes.
		/// </summary>
		private void WriteContentDispositionFileHeader(Stream targetStream, string name, string fileName, string contentType)
		{
			string headerStr = "Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\n";

			headerStr = string.Concat(headerStr, "Content-Type: ", contentType, "\r\n\r\n");
			WriteStringToStream(targetStream, headerStr);
		}

		/// <summary>
		/// Same layout as a form field, but with the file header and the attachment bytes written
		/// as given, without encoding.
		/// </summary>
		private void WriteAttachment(Stream targetStream, string paramName, byte[] attachment, string attachmentName, string attachmentType)
		{
			WriteBoundary(targetStream, false);
			WriteContentDispositionFileHeader(targetStream, paramName, attachmentName, attachmentType);

			targetStream.Write(attachment, 0, attachment.Length);

			WriteStringToStream(targetStream, "\r\n");
		}
	}
}
