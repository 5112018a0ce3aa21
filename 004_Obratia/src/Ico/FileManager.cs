/*
 * Builds the fixed set of per-user folders the application browses and stores state in, and hands
 * out their paths. The first read of Instance runs the constructor once. The constructor creates
 * each Episode 7 folder under the user's Personal (Documents) folder, plus an AppState folder
 * under ApplicationData. A folder that did not exist yet is filled with the top-level files of its
 * Episode 6 counterpart. The indexer and the state-path properties then read the shared folder
 * dictionary and appState field that the constructor filled.
 */
using System.Collections.Generic;
using Obratia.Ico.DataModel;
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Windows.Forms;
using System.Management;

namespace Obratia.Ico
{
    public class FileManager
    {


        /// <summary>
        /// Keys for the folder dictionary; only the first five get entries, and the app-state
        /// folder is reached through AppStatePath instead.
        /// </summary>
        public enum Folders { userWorkspaceFolder, userTaskFolder, userSourcesTaskFolder, userEncodingsTaskFolder, userDestinationsTaskFolder, userAppStateFolder };

        /// <summary>
        /// Set only by the Instance getter, so it stays null until the first call to that getter.
        /// </summary>
        static FileManager instance;

        /// <summary>
        /// Private, so the only way to get an object is through Instance; it touches the disk on
        /// first use.
        /// </summary>
        FileManager()
        {
            string episodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 7\\Workflows";
            string prePulledEpisodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 6\\Workflows";
            UrlModel userJobItem = new UrlModel();
            userJobItem.LocalPath = episodeFolder;
            // Seeding happens only when the target is newly created; an existing target, even an
            // empty one, is never refreshed from the Episode 6 folder.
            if (!Directory.Exists(episodeFolder))
            {
                Directory.CreateDirectory(episodeFolder);

                if (Directory.Exists(prePulledEpisodeFolder))
                {
                    // Copies only the files directly inside the Episode 6 folder, not its
                    // subfolders, so each nested folder below needs its own seeding step.
                    DirectoryFileCopy(prePulledEpisodeFolder, episodeFolder);
                }
            }
            
            episodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 7\\Tasks";
            prePulledEpisodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 6\\Tasks";
            UrlModel userTaskItem = new UrlModel();
            userTaskItem.LocalPath = episodeFolder;
            if (!Directory.Exists(episodeFolder))
            {
                Directory.CreateDirectory(episodeFolder);

                if (Directory.Exists(prePulledEpisodeFolder))
                {
                    DirectoryFileCopy(prePulledEpisodeFolder, episodeFolder);
                }
            }

            // Tasks was created first, so a new Tasks folder gets only the Episode 6 Tasks files,
            // and Sources is then checked and seeded separately.
            episodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 7\\Tasks\\Sources";
            prePulledEpisodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 6\\Tasks\\Sources";
            UrlModel sourcesItem = new UrlModel();
            sourcesItem.LocalPath = episodeFolder;
            if (!Directory.Exists(episodeFolder))
            {
                Directory.CreateDirectory(episodeFolder);

                if (Directory.Exists(prePulledEpisodeFolder))
                {
                    DirectoryFileCopy(prePulledEpisodeFolder, episodeFolder);
                }
            }

            episodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 7\\Tasks\\Encodings";
            prePulledEpisodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 6\\Tasks\\Encodings";
            UrlModel encodingsItem = new UrlModel();
            encodingsItem.LocalPath = episodeFolder;
            if (!Directory.Exists(episodeFolder))
            {
                Directory.CreateDirectory(episodeFolder);

                if (Directory.Exists(prePulledEpisodeFolder))
                {
                    DirectoryFileCopy(prePulledEpisodeFolder, episodeFolder);
                }
            }

            // The Deployments folder backs the userDestinationsTaskFolder key.
            episodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 7\\Tasks\\Deployments";
            prePulledEpisodeFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Episode 6\\Tasks\\Deployments";
            UrlModel destinationsItem = new UrlModel();
            destinationsItem.LocalPath = episodeFolder;
            if (!Directory.Exists(episodeFolder))
            {
                Directory.CreateDirectory(episodeFolder);

                if (Directory.Exists(prePulledEpisodeFolder))
                {
                    DirectoryFileCopy(prePulledEpisodeFolder, episodeFolder);
                }
            }
            
            // Each model wraps the UrlModel whose LocalPath was set above, so the indexer returns
            // these folders with their Episode 7 paths.
            outrunFolders = new Dictionary<Folders, FileBrowserFolderModel>();
            outrunFolders[Folders.userWorkspaceFolder] = new FileBrowserFolderModel("User Workflows", userJobItem, true, true);
            outrunFolders[Folders.userTaskFolder] = new FileBrowserFolderModel("User Tasks", userTaskItem, true, true);
            outrunFolders[Folders.userSourcesTaskFolder] = new FileBrowserFolderModel("User Sources", sourcesItem, true, true);
            outrunFolders[Folders.userEncodingsTaskFolder] = new FileBrowserFolderModel("User Encoders", encodingsItem, true, true);
            outrunFolders[Folders.userDestinationsTaskFolder] = new FileBrowserFolderModel("User Deployments", destinationsItem, true, true);            
        
            // Application state lives under ApplicationData rather than Personal, and is seeded
            // the same way from the Episode 6 AppState folder.
            appState = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "\\Obratia\\Episode 7\\AppState";
            string prePulledAppState = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "\\Obratia\\Episode 6\\AppState";
            if (!Directory.Exists(appState))
            {
                Directory.CreateDirectory(appState);

                if (Directory.Exists(prePulledAppState))
                {
                    DirectoryFileCopy(prePulledAppState, appState);
                }
            }

            
        }

        /// <summary>
        /// Same as DirectoryFileCopy, except each source file is deleted once its copy is written.
        /// </summary>
        static void DirectoryFileMove(string sourceFolder, string destinationFolder)
        {
            if (string.IsNullOrEmpty(sourceFolder) || string.IsNullOrEmpty(destinationFolder))
                throw new ArgumentException("Argument is null or empty!");

            string[] files = Directory.GetFiles(sourceFolder);

            string fileName = "";
            string destFile = "";

            foreach (string s in files)
            {
                fileName = System.IO.Path.GetFileName(s);
                destFile = System.IO.Path.Combine(destinationFolder, fileName);
                // The delete runs only after the copy succeeds; if File.Copy throws, the source
                // file and any files not yet processed stay in place.
                File.Copy(s, destFile, true);

                // Delete
                File.Delete(s);
            }
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty path; a source folder with no files copies
        /// nothing.
        /// </summary>
        static void DirectoryFileCopy(string sourceFolder, string destinationFolder)
        {
            if (string.IsNullOrEmpty(sourceFolder) || string.IsNullOrEmpty(destinationFolder))
                throw new ArgumentException("Argument is null or empty!");

            // Lists top-level files only, so subdirectories and their contents are skipped.
            string[] files = Directory.GetFiles(sourceFolder);

            string fileName = "";
            string destFile = "";

            foreach (string s in files)
            {
                fileName = System.IO.Path.GetFileName(s);
                destFile = System.IO.Path.Combine(destinationFolder, fileName);
                // The overwrite flag replaces any same-named file already in the destination
                // rather than throwing.
                File.Copy(s, destFile, true);
            }
        }        

        public static FileManager Instance
        {
            get
            {
                // Lazy creation: the first read pays for all folder creation and copying, and
                // later reads return the same object.
                if (instance == null)
                {
                    instance = new FileManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Reading a key that has no entry, such as userAppStateFolder, throws
        /// KeyNotFoundException, since the constructor fills only five keys.
        /// </summary>
        public FileBrowserFolderModel this[Folders index]
        {
            get { return outrunFolders[index]; }
        }

        Dictionary<Folders, FileBrowserFolderModel> outrunFolders;

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        string appState;
        public string AppStatePath
        {
            get { return appState; }
        }

        public string MediaBrowerStatePath
        {
            get
            {
                // Appends a separator and the file name, so an AppStatePath of X\AppState gives
                // X\AppState\MediaBrowser.osl.
                return this.AppStatePath + Path.DirectorySeparatorChar + "MediaBrowser.osl";
            }
        }

        public string DisabledLicensesPath
        {
            get
            {
                return this.AppStatePath + Path.DirectorySeparatorChar + "DisabledLicenses.osl";
            }
        }

        public string EnabledLicensesPath
        {
            get
            {
                // Path.Combine inserts the separator itself, so the result has the same shape as
                // the concatenated paths above.
                return Path.Combine(this.AppStatePath, "ActivatedLicenses.osl");
            }
        }
    }
}
