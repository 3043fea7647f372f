/*
 * Multipart part holding text: setting StringData replaces Data with a new memory stream of the
 * string's UTF-8 bytes, which TrackerUpload reads and then disposes.
 */
using System.IO;
using System.Text;

namespace Duenna.WPF.Trackers
{
    internal class StringMimePart : MimePart
    {
        private Stream _data;

        public string StringData
        {
            set
            {
                _data = new MemoryStream(Encoding.UTF8.GetBytes(value));
            }
        }

        public override Stream Data
        {
            get { return _data; }
        }
    }
}
