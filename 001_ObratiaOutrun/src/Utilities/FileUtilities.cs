/*
 * Holds file helpers behind one eagerly built shared instance; GenerateUniquePath picks a name
 * that neither a file nor a folder takes yet.
 */
using System.IO;

namespace Obratia.Outrun.Utilities.FileManagement
{
    public sealed class FileUtilities
    {
        static readonly FileUtilities instance = new FileUtilities();

        private FileUtilities() { }

        public static FileUtilities Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Returns the path itself when nothing stands there, else the first free "name (n)" beside it.
        /// </summary>
        public string GenerateUniquePath(string path)
        {
            // A path taken by a folder counts as taken too.
            if (!File.Exists(path) && !Directory.Exists(path))
                return path;
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            // Counts up without bound until a free name turns up: with "clip.mp4" and "clip
            // (1).mp4" present, "clip (2).mp4" in the same folder is returned.
            for (int n = 1; ; n++)
            {
                string candidate = Path.Combine(folder, string.Format("{0} ({1}){2}", name, n, extension));
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        public bool IsFolder(string path)
        {
            return Directory.Exists(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
