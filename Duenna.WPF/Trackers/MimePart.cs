/*
 * Base for one part of a multipart/form-data body: subclasses supply the content stream, and
 * callers fill Headers. GenerateHeaderFooterData must run before Header is read, because it builds
 * and caches the encoded part header.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace Duenna.WPF.Trackers
{
    internal abstract class MimePart
    {
        private NameValueCollection _headers = new NameValueCollection();
        private byte[] _header;

        public abstract Stream Data
        {
            get;
        }

        public NameValueCollection Headers
        {
            get { return _headers; }
        }

        public byte[] Header
        {
            get { return _header; }
        }

        public long GenerateHeaderFooterData(string boundary)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("--");
            stringBuilder.Append(boundary);
            stringBuilder.AppendLine();

            foreach (var key in _headers.AllKeys)
            {
                stringBuilder.Append(key);
                stringBuilder.Append(": ");
                stringBuilder.AppendLine(_headers[key]);
            }

            stringBuilder.AppendLine();
            _header = Encoding.UTF8.GetBytes(stringBuilder.ToString());

            // Size of this part in the body: header bytes, content length and the two-byte line
            // break written after the content; e.g. a 60-byte header with 100 bytes of content
            // counts 162. Data must report its Length, which needs a seekable stream.
            return _header.Length + Data.Length + 2;
        }
    }
}
