using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using Obratia.Ico.DataModel;
using Obratia.Ico.Library;
using Obratia.Outrun.Utilities.FileManagement;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The file browsing layer under the media browser and the task library: URLs, folder
    /// listing, bookmarks and the library's file operations, in a temporary folder.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid().ToString("N"));

        public LibraryTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Make(params string[] relativePaths)
        {
            foreach (string relative in relativePaths)
            {
                string path = Path.Combine(dir, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!relative.EndsWith("/"))
                    File.WriteAllText(path, relative);
            }
            return dir;
        }

        static string[] Names(IEnumerable<FileBrowserFileModel> files)
        {
            return files.Select(f => f.FileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void APathBecomesAFileUrlAndBack()
        {
            string path = Path.Combine(dir, "Episode 7", "clip #1.mov");

            string url = UrlModel.FileUrlFromPath(path);

            Assert.Equal("file://" + dir + "/Episode%207/clip%20%231.mov", url);
            Assert.Equal(path, UrlModel.PathFromFileUrl(url));
            UrlModel model = new UrlModel { LocalPath = path };
            Assert.Equal(url, model.Url);
            Assert.Equal(path, model.LocalPath);
            Assert.Equal("clip #1.mov", model.Name);
            Assert.Equal(url, UrlModel.FileUrlFromPath(url));
        }

        [Fact]
        public void SmbAndFtpUrlsWithUserPasswordAndPortAreParsedIntoTheirParts()
        {
            string smb = "smb://STUDIO;editor:p%40ss%3aword@nas01:445/media/in%20box";

            Assert.Equal("smb", UrlModel.UrlScheme(smb));
            Assert.Equal("STUDIO", UrlModel.UrlDomain(smb));
            Assert.Equal("editor", UrlModel.UrlUser(smb));
            Assert.Equal("p@ss:word", UrlModel.UrlPassword(smb));
            Assert.Equal("nas01", UrlModel.UrlHost(smb));
            Assert.Equal("445", UrlModel.UrlSerivce(smb));
            Assert.Equal("/media/in box", UrlModel.UrlPath(smb));
            Assert.Equal("in box", new UrlModel { Url = smb }.Name);

            // Built the way the URL picker's BrowseFormatModel builds it: host, path, scheme, user,
            // password, port.
            string ftp = UrlModel.UrlNewHost("", "ftp.example.org");
            ftp = UrlModel.UrlNewPath(ftp, "upload/out");
            ftp = UrlModel.UrlNewScheme(ftp, "ftp");
            ftp = UrlModel.UrlNewUser(ftp, "bob");
            ftp = UrlModel.UrlNewPwd(ftp, "s3cr@t");
            ftp = UrlModel.UrlNewService(ftp, "2121");

            Assert.Equal("ftp://bob:s3cr%40t@ftp.example.org:2121/upload/out", ftp);
            Assert.Equal("s3cr@t", UrlModel.UrlPassword(ftp));
            Assert.Equal("", UrlModel.UrlDomain(ftp));
            Assert.Equal("2121", UrlModel.UrlSerivce(ftp));
            Assert.Equal("wiretap", UrlModel.UrlScheme("wiretap://flame:7549/stone/clips"));
        }

        [Fact]
        public void TheDisplayFormMasksThePasswordAndKeepsItWhenWrittenBack()
        {
            UrlModel model = new UrlModel { Url = "ftp://bob:secret@host:21/in" };

            Assert.Equal("ftp://bob:******@host:21/in", model.UrlPwd);
            model.UrlPwd = model.UrlPwd;
            Assert.Equal("ftp://bob:secret@host:21/in", model.Url);
            model.UrlPwd = "ftp://bob:other@host:21/in";
            Assert.Equal("other", UrlModel.UrlPassword(model.Url));
            model.UrlPwd = Path.Combine(dir, "out");
            Assert.Equal(UrlModel.FileUrlFromPath(Path.Combine(dir, "out")), model.Url);
        }

        [Fact]
        public void AFolderModelListsAMadeFoldersSubfoldersAndFiles()
        {
            Make("root/B/", "root/a/deep.mov", "root/.cache/x", "root/z.mov", "root/clip.mp4", "root/.hidden");
            string root = Path.Combine(dir, "root");
            FileBrowserFolderModel folder = new FileBrowserFolderModel("Root", new UrlModel { LocalPath = root });

            folder.LoadChildren(false);
            folder.LoadChildrenFiles(false);

            Assert.Equal(new[] { "a", "B" }, folder.ChildFolders.Select(f => f.FolderName).ToArray());
            Assert.Equal(UrlModel.FileUrlFromPath(Path.Combine(root, "a")), folder.ChildFolders[0].Url.Url);
            Assert.Equal(UrlModel.FileTypes.Directory, folder.ChildFolders[0].Url.FileType);
            Assert.Equal(new[] { "clip.mp4", "z.mov" }, Names(folder.ChildFiles));
            Assert.Equal(Path.Combine(root, "z.mov"), folder.ChildFiles.Single(f => f.FileName == "z.mov").Url.LocalPath);
            Assert.Equal("root/z.mov".Length, folder.ChildFiles.Single(f => f.FileName == "z.mov").Size);
            Assert.Empty(folder.ChildFilesRecurse);

            folder.LoadChildrenRecurse = true;
            folder.LoadChildrenFiles(true);

            Assert.Equal(new[] { "clip.mp4", "deep.mov", "z.mov" }, Names(folder.ChildFilesRecurse));
            Assert.Null(folder.LoadError);
        }

        [Fact]
        public void ANewFolderIsMadeAndListedOnceTheLoadedStatusIsReset()
        {
            Make("root/old/");
            FileBrowserFolderModel folder = new FileBrowserFolderModel("Root", new UrlModel { LocalPath = Path.Combine(dir, "root") });
            List<string> changes = new List<string>();
            folder.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            folder.LoadChildren(false);

            // As FileBrowserViewModel.NewFolderOnExecute makes it.
            Directory.CreateDirectory(folder.Url.LocalPath + Path.DirectorySeparatorChar + "New Folder");
            folder.LoadChildren(false);
            Assert.Equal(new[] { "old" }, folder.ChildFolders.Select(f => f.FolderName).ToArray());

            folder.ResetLoadedStatus();
            folder.LoadChildren(false);

            Assert.Equal(new[] { "New Folder", "old" }, folder.ChildFolders.Select(f => f.FolderName).ToArray());
            Assert.Contains("ResetLoadedStatus", changes);
        }

        [Fact]
        public void AFolderThatCannotBeListedKeepsItsErrorAndListsNothing()
        {
            FileBrowserFolderModel missing = new FileBrowserFolderModel("Gone", new UrlModel { LocalPath = Path.Combine(dir, "gone") });
            FileBrowserFolderModel wiretap = new FileBrowserFolderModel("Flame", new UrlModel { Url = "wiretap://flame:7549/stone" });
            List<string> changes = new List<string>();
            missing.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            missing.LoadChildren(false);
            wiretap.LoadChildrenFiles(false);

            Assert.Empty(missing.ChildFolders);
            Assert.False(string.IsNullOrEmpty(missing.LoadError));
            Assert.Contains("LoadError", changes);
            Assert.Empty(wiretap.ChildFiles);
            Assert.Contains("wiretap", wiretap.LoadError);

            Directory.CreateDirectory(Path.Combine(dir, "gone"));
            missing.LoadChildren(true);
            Assert.Null(missing.LoadError);
        }

        /// <summary>
        /// A minimal FTP server on 127.0.0.1 (port 0) that serves one Unix style listing and
        /// records the commands it was sent.
        /// </summary>
        [Fact]
        public void AnFtpFolderIsListedWithTheUrlsUserAndPassword()
        {
            TcpListener control = new TcpListener(IPAddress.Loopback, 0);
            TcpListener data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            List<string> received = new List<string>();
            string listing = "drwxr-xr-x 1 ftp ftp 0 Jan 01 00:00 clips\r\n-rw-r--r-- 1 ftp ftp 1234 Jan 01 00:00 my file.mov\r\n";
            Thread server = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = control.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    using (client)
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        Action<string> reply = line => { byte[] b = Encoding.ASCII.GetBytes(line + "\r\n"); stream.Write(b, 0, b.Length); };
                        reply("220 ready");
                        string command;
                        while ((command = reader.ReadLine()) != null)
                        {
                            lock (received) received.Add(command);
                            string verb = command.Split(' ')[0].ToUpperInvariant();
                            int port = ((IPEndPoint)data.LocalEndpoint).Port;
                            if (verb == "USER") reply("331 password");
                            else if (verb == "PASS") reply("230 in");
                            else if (verb == "PWD") reply("257 \"/\"");
                            else if (verb == "PASV") reply(string.Format("227 Entering Passive Mode (127,0,0,1,{0},{1})", port / 256, port % 256));
                            else if (verb == "LIST" || verb == "NLST")
                            {
                                reply("150 listing");
                                using (TcpClient d = data.AcceptTcpClient())
                                {
                                    byte[] b = Encoding.ASCII.GetBytes(listing);
                                    d.GetStream().Write(b, 0, b.Length);
                                }
                                reply("226 done");
                            }
                            else if (verb == "QUIT") { reply("221 bye"); break; }
                            else reply("200 ok");
                        }
                    }
                }
            });
            server.IsBackground = true;
            server.Start();
            try
            {
                int controlPort = ((IPEndPoint)control.LocalEndpoint).Port;
                FileBrowserFolderModel folder = new FileBrowserFolderModel("FTP", new UrlModel { Url = "ftp://bob:s3cr%40t@127.0.0.1:" + controlPort + "/up" });

                folder.LoadChildren(false);
                folder.LoadChildrenFiles(false);

                Assert.Null(folder.LoadError);
                Assert.Equal("my file.mov", folder.ChildFiles.Single().FileName);
                Assert.Equal(1234, folder.ChildFiles.Single().Size);
                Assert.Equal("/up/my file.mov", UrlModel.UrlPath(folder.ChildFiles.Single().Url.Url));
                Assert.Equal(new[] { "clips" }, folder.ChildFolders.Select(f => f.FolderName).ToArray());
                Assert.Equal("ftp://bob:s3cr%40t@127.0.0.1:" + controlPort + "/up/clips", folder.ChildFolders[0].Url.Url);
                lock (received)
                {
                    Assert.Contains("USER bob", received);
                    Assert.Contains("PASS s3cr@t", received);
                    Assert.Contains(received, c => c.StartsWith("LIST") || c.StartsWith("CWD"));
                }
            }
            finally
            {
                control.Stop();
                data.Stop();
                Assert.True(server.Join(5000));
            }
        }

        [Fact]
        public void ABookmarkIsSavedAndRestored()
        {
            FileBrowserFolderModel bookmark = new FileBrowserFolderModel("NAS media", new UrlModel { Url = "smb://STUDIO;editor:pw@nas01/media", SslMode = 2 });
            bookmark.IsBookmarkDeleteEnabled = true;
            bookmark.LoadChildren(false);
            string osl = Path.Combine(dir, "MediaBrowser.osl");

            using (Stream stream = File.Open(osl, FileMode.Create))
                new BinaryFormatter().Serialize(stream, new List<FileBrowserFolderModel> { bookmark });
            List<FileBrowserFolderModel> restored;
            using (Stream stream = File.Open(osl, FileMode.Open))
                restored = (List<FileBrowserFolderModel>)new BinaryFormatter().Deserialize(stream);

            FileBrowserFolderModel back = restored.Single();
            Assert.Equal("NAS media", back.FolderName);
            Assert.Equal(bookmark.Url, back.Url);
            Assert.Equal(2, back.Url.SslMode);
            Assert.True(back.IsEditable);
            Assert.True(back.IsBookmarkDeleteEnabled);
            Assert.False(back.ChildenFoldersLoaded);
            Assert.Null(back.LoadError);
            Assert.Null(back.ChildFolders);
        }

        [Fact]
        public void TheTaskLibraryListsTheTasksInItsFoldersAndADuplicateBesideOne()
        {
            Make("Encodings/H264.epitask", "Encodings/Web/Small.epitask", "templates/File List.epitask");
            string encodings = Path.Combine(dir, "Encodings");
            // As FileManager makes the user folder, LibraryViewModel the system one, and the
            // library's browsers load them (recursive).
            FileBrowserFolderModel user = new FileBrowserFolderModel("User Encoders", new UrlModel { LocalPath = encodings }, true, true) { LoadChildrenRecurse = true };
            FileBrowserFolderModel system = new FileBrowserFolderModel("System Encoders", new UrlModel { LocalPath = Path.Combine(dir, "templates") }, false) { LoadChildrenRecurse = true };
            user.LoadChildrenFiles(false);
            system.LoadChildrenFiles(false);

            Assert.Equal(new[] { "H264.epitask", "Small.epitask" }, Names(user.ChildFilesRecurse));
            Assert.Equal(new[] { "File List.epitask" }, Names(system.ChildFilesRecurse));

            // TaskLibrary.OnDuplicateTask: the copy goes beside the task under a free name.
            string h264 = user.ChildFilesRecurse.Single(f => f.FileName == "H264.epitask").Url.LocalPath;
            string copy = FileUtilities.Instance.GenerateUniquePath(h264);
            LibraryManager.Instance.Copy(h264, copy);
            user.ResetLoadedStatus();
            user.LoadChildrenFiles(false);

            Assert.Equal(Path.Combine(encodings, "H264 (1).epitask"), copy);
            Assert.Equal(new[] { "H264 (1).epitask", "H264.epitask", "Small.epitask" }, Names(user.ChildFilesRecurse));
        }

        [Fact]
        public void TheTaskLibraryRenamesAndRemovesAUserTaskButNoSystemOne()
        {
            Make("Encodings/H264.epitask", "templates/File List.epitask");
            FileBrowserFolderModel user = new FileBrowserFolderModel("User Encoders", new UrlModel { LocalPath = Path.Combine(dir, "Encodings") }, true, true) { LoadChildrenRecurse = true };
            FileBrowserFolderModel system = new FileBrowserFolderModel("System Encoders", new UrlModel { LocalPath = Path.Combine(dir, "templates") }, false) { LoadChildrenRecurse = true };
            user.LoadChildrenFiles(false);
            system.LoadChildrenFiles(false);
            FileBrowserFileModel fileList = system.ChildFilesRecurse.Single();

            // As TaskLibrary's rename (name without extension) and remove commands call them.
            LibraryManager.Instance.RenameUserFileModel(user.ChildFilesRecurse.Single(), "H264 720p");
            LibraryManager.Instance.RenameUserFileModel(fileList, "Mine");
            LibraryManager.Instance.DeleteUserFileModel(fileList);
            user.ResetLoadedStatus();
            user.LoadChildrenFiles(false);

            Assert.Equal(new[] { "H264 720p.epitask" }, Names(user.ChildFilesRecurse));
            Assert.Equal("Encodings/H264.epitask", File.ReadAllText(user.ChildFilesRecurse.Single().Url.LocalPath));
            Assert.True(File.Exists(fileList.Url.LocalPath));
            Assert.False(File.Exists(Path.Combine(dir, "templates", "Mine.epitask")));

            LibraryManager.Instance.DeleteUserFileModel(user.ChildFilesRecurse.Single());

            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Encodings")));
        }
    }
}
