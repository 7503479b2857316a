/*
 * Fetches text over HTTP with HttpWebRequest, either synchronously or asynchronously. Both public
 * getters build a request through CreateRequest, which applies fixed default headers, the caller's
 * header overrides and an optional POST body. They then pass the response to ParseWebResponse,
 * which undoes gzip or deflate compression and decodes the body using the charset the server
 * named. The static constructor changes process-wide connection settings the first time the class
 * is used, and AcceptLanguage is shared static state that every request reads.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using System.Net.Security;
using System.Runtime.CompilerServices; // For MethodImpl, NoInlining

namespace Rennonex.Common {
    public class HttpClientEx {
        /// <summary>
        /// Sent as the Accept-Language header on every request, so assign it before the first call.
        /// </summary>
        public static string AcceptLanguage;

        /// <summary>
        /// Changes ServicePointManager for the whole process, so every HttpWebRequest gets at most
        /// 100 connections per host and no Expect: 100-continue handshake. A server certificate is
        /// accepted only when the policy check reports no errors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static HttpClientEx() {
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.ServerCertificateValidationCallback = (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors) => {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<string> GetStringAsync(string url) {
            // Only GET with the default headers is possible here, and the response is disposed
            // once its body has been read.
            using (var response = (HttpWebResponse)(await CreateRequest(url).GetResponseAsync().ConfigureAwait(false))) {
                return ParseWebResponse(response);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string url, string method = "GET", string postData = null, Dictionary<string, string> headers = null) {
            using (var response = (HttpWebResponse)CreateRequest(url, method, postData, headers).GetResponse()) {
                return ParseWebResponse(response);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HttpWebRequest CreateRequest(string url, string method = "GET", string postData = null, Dictionary<string, string> headers = null) {
            var request = (HttpWebRequest)WebRequest.Create(url);
            InitProxy(ref request);
            // Configuration may already open and write the request stream for a POST body, so it
            // must be the last step before the request is returned.
            ConfigureWebRequest(ref request, method, postData, headers);
            return request;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitProxy(ref HttpWebRequest request) {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ConfigureWebRequest(ref HttpWebRequest request, string method, string postData, Dictionary<string, string> headers) {
            request.Method = method;
            request.UserAgent = "Rennonex/1.0";
            request.Accept = "*/*, application/json";
            request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
            request.Headers.Add("Accept-Language", AcceptLanguage);
            request.Referer = "https://youtube.com/";
            request.Headers.Add("Origin", "https://youtube.com");

            if (headers != null) {
                foreach (var header in headers) {
                    // Keys are lowercased so that any casing of these restricted headers reaches
                    // the typed properties, which HttpWebRequest requires in place of the Headers
                    // collection.
                    switch (header.Key.ToLowerInvariant()) {
                        case "content-type":
                            request.ContentType = header.Value;
                            break;
                        case "user-agent":
                            request.UserAgent = header.Value;
                            break;
                        case "accept":
                            request.Accept = header.Value;
                            break;
                        case "accept-encoding":
                            request.Headers[HttpRequestHeader.AcceptEncoding] = header.Value;
                            break;
                        default:
                            // Try to find the header; if it exists, update it, otherwise add it.
                            if (request.Headers.AllKeys.Contains(header.Key)) {
                                request.Headers[header.Key] = header.Value;
                            } else {
                                request.Headers.Add(header.Key, header.Value);
                            }
                            break;
                    }
                }
            }

            // The method check is case-sensitive, so "post" sends no body. The body is written
            // after every header because opening the request stream fixes the headers, and later
            // changes would throw.
            if (method.Equals("POST") && Extensions.NotNullOrEmpty(postData)) {
                var requestStream = request.GetRequestStream();
                var bytes = Encoding.UTF8.GetBytes(postData);
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                requestStream.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ParseWebResponse(HttpWebResponse response) {
            Encoding encoding = Encoding.UTF8; // Default encoding
            // For "text/html; charset=ISO-8859-1" the group captures "ISO-8859-1". Without a
            // match, UTF-8 is kept, and an unknown name makes GetEncoding throw.
            Match match = Regex.Match(response.ContentType, @"charset=([^'\¡]+)", RegexOptions.IgnoreCase);
            if (match.Success) {
                encoding = Encoding.GetEncoding(match.Groups[1].ToString());
            }

            Stream stream = response.GetResponseStream();
            // gzip is tested before deflate, and an empty ContentEncoding leaves the raw response
            // stream in place.
            if (response.ContentEncoding.ToLower().Contains("gzip")) {
                stream = new GZipStream(stream, CompressionMode.Decompress);
            } else if (response.ContentEncoding.ToLower().Contains("deflate")) {
                stream = new DeflateStream(stream, CompressionMode.Decompress);
            }

            // Disposing the reader also disposes the wrapped decompression stream and the response
            // stream.
            using (var streamReader = new StreamReader(stream, encoding)) {
                return streamReader.ReadToEnd();
            }
        }
    }
}
