using System;

namespace Obratia.Outrun.Utilities.LocalSystem
{
    public static class FileSystem
    {
        public enum SpecialFolder
        {
            MyVideo = Environment.SpecialFolder.MyVideos
        }

        /// <summary>
        /// The path of a shell folder; with create it is made when missing.
        /// </summary>
        public static string GetSpecialFolderPath(SpecialFolder folder, bool create)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)folder, create ? Environment.SpecialFolderOption.Create : Environment.SpecialFolderOption.None);
        }
    }
}
