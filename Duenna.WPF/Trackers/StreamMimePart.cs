/*
 * Multipart part whose content is a stream handed in through SetStream; Data stays null until
 * then.
 */
using System.IO;

namespace Duenna.WPF.Trackers
{
    internal class StreamMimePart : MimePart
    {
        private Stream _data;

        public void SetStream(Stream stream)
        {
            _data = stream;
        }

        public override Stream Data
        {
            get { return _data; }
        }
    }
}
