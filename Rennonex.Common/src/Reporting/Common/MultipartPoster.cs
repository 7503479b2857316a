using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Rennonex.Common.Reporting.Common
{
    /// <summary>Posts helpdesk tickets as multipart/form-data.</summary>
    internal static class MultipartPoster
    {
        /// <summary>
        /// Blocks until the post completes. A non-success status throws HttpRequestException.
        /// </summary>
        internal static void Post(string url, IEnumerable<KeyValuePair<string, string>> fields, IEnumerable<(string Field, string Name, string MimeType, byte[] Content)> files, AuthenticationHeaderValue authorization = null)
        {
            // Each call creates its own HttpClient and disposes it at the end.
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                client.DefaultRequestHeaders.Authorization = authorization;
                // A field with a null value is left out of the form rather than sent empty.
                foreach (var field in fields)
                    if (field.Value != null)
                        form.Add(new StringContent(field.Value), field.Key);
                foreach (var file in files)
                {
                    var content = new ByteArrayContent(file.Content);
                    content.Headers.ContentType = new MediaTypeHeaderValue(file.MimeType);
                    form.Add(content, file.Field, file.Name);
                }
                // Run off the caller's synchronization context so a UI-thread caller cannot deadlock.
                Task.Run(() => client.PostAsync(url, form)).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            }
        }
    }
}
