/*
 * Posts one file as a multipart/form-data HTTP request and returns the response body as text. The
 * public Upload creates the request from a URL and hands it to the private overload, which builds
 * a part per form field plus one for the file, sums their sizes to set Content-Length, then writes
 * each header, its content and the closing boundary. Content streams are disposed once written, or
 * in the catch block if anything fails, and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Duenna.WPF.Trackers
{
    internal class TrackerUpload
    {
        /// <summary>
        /// Private constructor: the class is used only through its static methods.
        /// </summary>
        private TrackerUpload()
        {
        }

        public static async Task<string> Upload(string url, UploadFile file)
        {
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
            }
            catch
            {
                // The file's stream is disposed here too when no request can be made for the address.
                file.Data.Dispose();
                throw;
            }
            // An empty form collection is passed, so the body holds only the file part.
            var response = await Upload(request, file, new NameValueCollection());

            using (var s = response.GetResponseStream())
            {
                using (var sr = new StreamReader(s))
                {
                    // Reads the whole reply as text with the reader's default UTF-8 decoding.
                    return sr.ReadToEnd();
                }
            }
        }

        private static async Task<HttpWebResponse> Upload(HttpWebRequest req, UploadFile file, NameValueCollection form)
        {
            var mimeparts = new List<MimePart>();
            try
            {
                foreach (var key in form.AllKeys)
                {
                    var part = new StringMimePart();
                    part.Headers["Content-Disposition"] = $"form-data; name=\"{key}\"";
                    part.StringData = form[key];
                    mimeparts.Add(part);
                }

                int numFiles = 0;
                var filePart = new StreamMimePart();
                if (string.IsNullOrEmpty(file.FieldName))
                {
                    file.FieldName = "file" + numFiles++;
                }

                // The file part is sent under the form field datafile with the file's name and
                // content type.
                filePart.Headers["Content-Disposition"] = $"form-data; name=\"datafile\"; filename=\"{file.FileName}\"";
                filePart.Headers["Content-Type"] = file.ContentType;
                filePart.SetStream(file.Data);
                mimeparts.Add(filePart);

                // The boundary comes from the current tick count in hex, so each request gets a
                // new one.
                var boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                req.Method = "POST";
                long contentLength = 0;
                // The closing delimiter is the boundary followed by two dashes and a line break.
                var footer = System.Text.Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");

                foreach (var p in mimeparts)
                {
                    // This call also builds each part's Header bytes, which the write loop below
                    // uses.
                    contentLength += p.GenerateHeaderFooterData(boundary);
                }

                // Example: a 25-character boundary gives a 31-byte footer, so a single 162-byte
                // part sets a Content-Length of 193.
                req.ContentLength = contentLength + footer.Length;

                var buffer = new byte[8192];
                var afterFile = System.Text.Encoding.UTF8.GetBytes("\r\n");
                int read;

                // The bytes written must total exactly ContentLength, so the order here mirrors
                // the size sum: header, content and line break per part, then the footer.
                using (var requestStream = await req.GetRequestStreamAsync())
                {
                    foreach (var p in mimeparts)
                    {
                        requestStream.Write(p.Header, 0, p.Header.Length);
                        while ((read = p.Data.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            requestStream.Write(buffer, 0, read);
                        }

                        // Each stream is disposed as soon as it is copied, including the caller's
                        // file stream.
                        p.Data.Dispose();
                        requestStream.Write(afterFile, 0, afterFile.Length);
                    }

                    requestStream.Write(footer, 0, footer.Length);
                }

                return (HttpWebResponse)await req.GetResponseAsync();
            }
            catch
            {
                // On any failure every part's stream is disposed, including ones already disposed
                // in the write loop, where a second Dispose call has no further effect.
                foreach (var p in mimeparts)
                {
                    if (p.Data != null)
                    {
                        p.Data.Dispose();
                    }
                }

                throw;
            }
        }
    }
}
