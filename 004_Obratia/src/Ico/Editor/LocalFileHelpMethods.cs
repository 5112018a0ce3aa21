namespace Obratia.Ico.Editor
{
    using System.IO;

    /// <summary>
    /// Writes content the apphelper produced (a task or workflow file) to a place the user picks.
    /// </summary>
    public static class LocalFileHelpMethods
    {
        /// <summary>
        /// Asks for a file name (starting from fileName with extension ext) and writes content
        /// there. Returns false when the user cancels.
        /// </summary>
        public static bool SaveFileWithDialog(byte[] content, string title, string fileName, string ext, string filter)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = title;
            dialog.FileName = fileName;
            dialog.DefaultExt = ext;
            dialog.Filter = filter;
            dialog.AddExtension = true;

            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            File.WriteAllBytes(dialog.FileName, content);
            return true;
        }
    }
}
