/*
 * Describes the file to upload: its content stream, form field name, file name and MIME type. The
 * path constructors open the file for reading at once and keep only its name without the folder;
 * the shortest one leaves FieldName null and uses application/octet-stream.
 */
using System.IO;

namespace Duenna.WPF.Trackers
{
    internal class UploadFile
    {
        public UploadFile(Stream data, string fieldName, string fileName, string contentType)
        {
            Data = data;
            FieldName = fieldName;
            FileName = fileName;
            ContentType = contentType;
        }

        public UploadFile(string fileName, string fieldName, string contentType)
            : this(File.OpenRead(fileName), fieldName, Path.GetFileName(fileName), contentType)
        {
        }

        public UploadFile(string fileName)
            : this(fileName, null, "application/octet-stream")
        {
        }

        public Stream Data
        {
            get;
            set;
        }

        public string FieldName
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }
    }
}
