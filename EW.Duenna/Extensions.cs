using System;
using System.IO;

namespace EW.Duenna
{
    public static class Extensions
    {
        /// <summary>
        /// True when the folder exists or can be made, and a file can be written and deleted there.
        /// </summary>
        public static bool CheckDirectoryAccess(this string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                var file = Path.Combine(path, Path.GetRandomFileName());
                File.WriteAllText(file, string.Empty);
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
