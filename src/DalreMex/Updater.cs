/*
 * Checks for updates on a background thread: it fetches a manifest from the update server,
 * downloads every listed file whose local copy differs in size or MD5 into a hidden staging
 * folder, and queues shell commands that swap those files in. CheckForUpdate keeps one instance,
 * whose constructor starts the worker, and the worker reports either the latest version or an
 * exception once through the caller's handler. Running files are never replaced in place: on
 * Application.ApplicationExit the queued commands go into a self-deleting batch file that waits,
 * replaces each file, removes the staging folder and can relaunch the program. Cancel sets the
 * canceled flag, which stops downloads and suppresses the batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace DalreMex {
    internal class Updater : IDisposable {
        static readonly string ROOT_PATH = Path.GetDirectoryName(Application.ExecutablePath);
        /// <summary>
        /// Downloads are staged here, so partial files left by a canceled run can be resumed next
        /// time.
        /// </summary>
        static readonly string TEMP_DIR = ROOT_PATH + @"\.updtmp";
        const int BUFFER_SIZE = 2048;
        /// <summary>
        /// The single live updater; null before CheckForUpdate and after Dispose, so the static
        /// members act on nothing.
        /// </summary>
        static Updater instance;


        /// <summary>
        /// Carries either a version plus changed flag or an Error; whichever constructor is not
        /// used leaves the other fields at null or false.
        /// </summary>
        public class UpdateDownloadedEventArgs : EventArgs {
            private bool fileChanged;
            private string version;
            private Exception error;

            public bool FileChanged {
                get { return fileChanged; }
            }

            public string LatestVersion {
                get { return version; }
            }

            public Exception Error {
                get { return error; }
            }

            public UpdateDownloadedEventArgs(string version, bool fileChanged) {
                this.version = version;
                this.fileChanged = fileChanged;
            }

            public UpdateDownloadedEventArgs(Exception e) {
                this.error = e;
            }
        }
        public delegate void UpdateDownloadedEventHandler(object sender, UpdateDownloadedEventArgs e);
        /// <summary>
        /// Invoked from the worker thread, so a handler that touches controls must marshal to the
        /// UI thread.
        /// </summary>
        UpdateDownloadedEventHandler updateDownloaded;
        /// <summary>
        /// Assigned only after every stale file has downloaded; its presence at exit is what
        /// triggers the replacement batch.
        /// </summary>
        List<string> batchCommands;

        Thread thread;
        /// <summary>
        /// Volatile because Dispose writes it on one thread while the download loop polls it on the
        /// worker.
        /// </summary>
        volatile bool canceled;
        bool restartApplication;

        /// <summary>
        /// Decrypted on every access and used as a format string taking product name, product
        /// version, hardware id, a traffic count and a language tag.
        /// </summary>
        private static string UPDATE_SERVER_URL {
            get {
                return Encryption.DecryptString(
					"28Cd9/ch9QxVcx1D4yYVoD+mxTvhyMR0YnricYepUeRdspuRbxhRASeSLdTndEAID04YdedSW736GTd4SE7Kg+mz4TEdX7oK");
            }
        }

        /// <summary>
        /// One manifest entry; two entries are equal when name and hash both match.
        /// </summary>
        private struct ServerFileInfo {
            public readonly string FileName;
            public readonly string Hash;
            public readonly long Size;
            public readonly DateTime Time;
            /// <summary>
            /// Shared by all entries and set by GetServerFiles, so DownloadUrl is meaningful only
            /// after a manifest has been read.
            /// </summary>
            static string downloadUrlBase;


            public string DownloadUrl {
                get { return downloadUrlBase + '/' + FileName; }
            }

            public string LocalFileName {
                // Forward slashes become the local separator, so "data/a.txt" maps to
                // ROOT_PATH\data\a.txt.
                get { return ROOT_PATH + Path.DirectorySeparatorChar + FileName.Replace('/', Path.DirectorySeparatorChar); }
            }

            public string TempFileName {
                get { return Path.GetFullPath(TEMP_DIR) + Path.DirectorySeparatorChar + FileName.Replace('/', Path.DirectorySeparatorChar); }
            }

            /// <summary>
            /// Parses one NUL-separated line of name, hash, size and Unix time; extra fields are
            /// ignored, and a negative or non-numeric size makes uint.Parse throw.
            /// </summary>
            public ServerFileInfo(string dataLine) {
                string[] chunks = dataLine.Split('\0');

                if (chunks.Length < 4) throw new ArgumentException("Not enough data splits!", "dataLine");

                for (int i = 0; i < chunks.Length; ++i)
                    chunks[i] = chunks[i].Trim();

                // Rejects names containing quotes, percent signs, command operators or line
                // breaks, since the name is pasted into quoted del and move lines of the batch
                // file.
                if (chunks[0].IndexOfAny(new[] { '"', '%', '&', '|', '<', '>', '^', '\r', '\n' }) >= 0)
                    throw new ArgumentException("Invalid file name!", "dataLine");

                this.FileName = chunks[0];
                // Normalised to upper case before IsUpToDate compares it with
                // Checksum.GetMD5String.
                this.Hash = chunks[1].ToUpper();
                this.Size = uint.Parse(chunks[2]);
                this.Time = Misc.DateTimeFromUnixTS(int.Parse(chunks[3]));
            }

            public override string ToString() {
                return FileName;
            }

            /// <summary>
            /// Hashes on Hash alone, which stays consistent with Equals because equal entries
            /// always share a hash.
            /// </summary>
            public override int GetHashCode() {
                return Hash.GetHashCode();
            }

            public override bool Equals(object obj) {
                if (obj == null || obj.GetType() != this.GetType()) return false;

                ServerFileInfo other = (ServerFileInfo)obj;
                return other.FileName == FileName && other.Hash == Hash;
            }

            /// <summary>
            /// Returns null on any network or parse failure because the catch swallows everything;
            /// LatestVersion and LastUpdate may already be set when a later line fails.
            /// </summary>
            public static ServerFileInfo[] GetServerFiles() {
                ServerFileInfo[] result = null;

                try {
                    using (WebClient client = new WebClient()) {
                        string lang = CultureInfo.CurrentCulture.IetfLanguageTag;
                        // The traffic placeholder is left empty here; reportTraffic fills it with
                        // a byte count.
                        string info_url = string.Format(UPDATE_SERVER_URL,
                            Uri.EscapeDataString(Application.ProductName),
                            Uri.EscapeDataString(Application.ProductVersion),
                            Misc.GetHardwareId(),
                            string.Empty, lang);

                        client.Headers.Set(HttpRequestHeader.UserAgent, "PeldalorUpdater");
                        client.Headers.Set(HttpRequestHeader.Referer, info_url);
                        byte[] data = client.DownloadData(info_url);

                        using (StreamReader reader = new StreamReader(new MemoryStream(data, false))) {
                            LatestVersion = reader.ReadLine();
                            LastUpdate = Misc.DateTimeFromUnixTS(int.Parse(reader.ReadLine()));
                            downloadUrlBase = reader.ReadLine().TrimEnd('/');

                            // A missing entry line makes ReadLine return null, the constructor
                            // throws, and the whole result becomes null.
                            int count = int.Parse(reader.ReadLine());
                            result = new ServerFileInfo[count];

                            for (int i = 0; i < count; ++i)
                                result[i] = new ServerFileInfo(reader.ReadLine());
                        }
                    }
                }
                catch { }

                return result;
            }

            /// <summary>
            /// The cheap size test runs before hashing, so a file of the wrong length is never
            /// read; a missing file is never up to date.
            /// </summary>
            public bool IsUpToDate(string fileName) {
                if (!File.Exists(fileName)) return false;
                if (new FileInfo(fileName).Length != this.Size) return false;

                string md5 = Checksum.GetMD5String(fileName);
                return md5 == this.Hash;
            }

            public bool IsUpToDate() {
                return IsUpToDate(LocalFileName);
            }

            /// <summary>
            /// Set as a side effect of the last GetServerFiles call and read by RunUpdate for its
            /// success report.
            /// </summary>
            public static string LatestVersion;
            public static DateTime LastUpdate;

        }

        /// <summary>
        /// Ignored while no updater exists; it must be set before exit to make the batch relaunch
        /// the program.
        /// </summary>
        public static bool RestartApplication {
            get { return instance == null ? false : instance.restartApplication; }
            set { if (instance != null) instance.restartApplication = value; }
        }

        /// <summary>
        /// True when the program was relaunched by the batch; an index above zero skips args[0],
        /// the executable path.
        /// </summary>
        public static bool ApplicationUpdated {
            get {
                var args = Environment.GetCommandLineArgs();
                return Array.IndexOf(args, "updated") > 0 || Array.IndexOf(args, "-updated") > 0;
            }
        }

        /// <summary>
        /// Starts the worker at once and hooks ApplicationExit, so construction alone begins
        /// network and disk activity.
        /// </summary>
        private Updater(UpdateDownloadedEventHandler updateDownloaded) {
            this.updateDownloaded = updateDownloaded;
            this.thread = new Thread(RunUpdate);
            this.thread.Start();

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
        }

        /// <summary>
        /// Clears instance so a later CheckForUpdate can start afresh, and drops the queued
        /// commands so the exit handler runs no batch.
        /// </summary>
        public void Dispose() {
            canceled = true;
            if (batchCommands != null) {
                batchCommands.Clear();
                batchCommands = null;
            }
            instance = null;
        }

        /// <summary>
        /// A no-op while an updater exists; constructor failures are swallowed.
        /// </summary>
        public static void CheckForUpdate(UpdateDownloadedEventHandler updateDownloaded) {
            try {
                if (instance == null)
                    instance = new Updater(updateDownloaded);
            }
            catch { }
        }

        public static void Cancel() {
            if (instance != null)
                instance.Dispose();
        }

        void RunUpdate() {
            // Waits a second before the first request.
            Thread.Sleep(1000);
            try {
                var files = ServerFileInfo.GetServerFiles();
                if (files == null) throw new WebException("Could not get server files!");

                bool changed = false;
                var commands = new List<string>();

                // The Hidden attribute is applied only when the folder is first created.
                DirectoryInfo tempDir = new DirectoryInfo(Path.GetFullPath(TEMP_DIR));
                if (!tempDir.Exists) {
                    tempDir.Create();
                    tempDir.Attributes |= FileAttributes.Hidden;
                }

                // download files
                for (int i = 0; i < files.Length; ++i)
                    if (!files[i].IsUpToDate()) {
                        changed = true;
                        // Each stale file gets two DownloadFile calls, each of which may retry
                        // once more; cancellation returns without calling the handler.
                        if (canceled || (!DownloadFile(files[i]) && !DownloadFile(files[i]))) {
                            if (canceled) return;
                            throw new WebException("Could not download " + files[i] + "!");
                        }

                        string dir = Path.GetDirectoryName(files[i].LocalFileName);
                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                        // Delete comes before move for each file, so the staged copy takes the old
                        // file's place.
                        commands.Add(string.Format(@"del ""{0}""", files[i].LocalFileName));
                        commands.Add(string.Format(@"move ""{0}"" ""{1}""", files[i].TempFileName, files[i].LocalFileName));
                    }

                // Removing the staging folder is always the last queued command.
                commands.Add(string.Format(@"rmdir /S /Q ""{0}""", Path.GetFullPath(TEMP_DIR)));
                batchCommands = commands;

                // Success is reported with a null sender; the error path passes this.
                updateDownloaded(null, new UpdateDownloadedEventArgs(ServerFileInfo.LatestVersion, changed));
            }
            catch (Exception e) {
                updateDownloaded(this, new UpdateDownloadedEventArgs(e));
            }
        }

        /// <summary>
        /// Resumes a partial download only when the staged file's write time equals the manifest
        /// time, which the finally block stamps after a completed or canceled transfer. Example:
        /// Size 10000 with 4096 staged bytes requests the range from 4096 and expects ContentLength
        /// 5904.
        /// </summary>
        bool DownloadFile(ServerFileInfo file, bool retry = true) {
            Stream responseStream = null;
            FileStream fstream = null;

            try {
                if (file.IsUpToDate(file.TempFileName)) return true;

                int start = 0;
                if (File.Exists(file.TempFileName)) {
                    DateTime time = File.GetLastWriteTime(file.TempFileName);
                    if (time.Equals(file.Time))
                        start = (int)(new FileInfo(file.TempFileName).Length);
                }

                // open request to file and set range
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(file.DownloadUrl);
                // AddRange with one value asks for everything from start to the end of the file.
                if (start > 0) request.AddRange(start);

                // check response
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // A length mismatch is thrown into the catch below, which deletes the staged file
                // and returns false.
                if (response.ContentLength + start != file.Size)
                    throw new WebException();

                // download and save data
                responseStream = response.GetResponseStream();

                if (start == 0) {
                    string dir = Path.GetDirectoryName(file.TempFileName);
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                    fstream = new FileStream(file.TempFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                else {
                    fstream = new FileStream(file.TempFileName, FileMode.Append, FileAccess.Write, FileShare.None);
                }

                byte[] buffer = new byte[BUFFER_SIZE];
                int readCount = 0;
                long received = 0;

                // Cancellation breaks out after the current chunk, leaving a partial file to
                // resume later.
                while ((readCount = responseStream.Read(buffer, 0, BUFFER_SIZE)) > 0) {
                    received += readCount;
                    fstream.Write(buffer, 0, readCount);
                    if (canceled) break;
                }

                if (received > 0) {
                    reportTraffic(received);
                }
            }
            catch {
                // Closes and deletes the partial file and reports failure; the finally block still
                // runs afterwards.
                try {
                    if (fstream != null) fstream.Close();
                    File.Delete(file.TempFileName);
                }
                catch { }

                return false;
            }
            finally {
                if (responseStream != null) responseStream.Close();
                if (fstream != null) fstream.Close();

                // Stamping after a cancel is what later lets the resume check accept the partial
                // file.
                if (canceled || file.IsUpToDate(file.TempFileName))  // always set the modified date if it is up to date
                    File.SetLastWriteTime(file.TempFileName, file.Time);
            }

            // A transfer that finished but fails the size or hash check is deleted and retried
            // once with retry set to false, so recursion stops after one repeat.
            bool ret = file.IsUpToDate(file.TempFileName);
            if (!canceled && !ret) {
                File.Delete(file.TempFileName);
                if (retry) return DownloadFile(file, false);
            }

            return ret;
        }

        /// <summary>
        /// Sends one request with the byte count and a two-letter language code, ignoring the
        /// response and swallowing every error.
        /// </summary>
        void reportTraffic(long traffic) {
            try {
                using (WebClient client = new WebClient()) {
                    string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    string info_url = string.Format(UPDATE_SERVER_URL,
                        Uri.EscapeDataString(Application.ProductName),
                        Uri.EscapeDataString(Application.ProductVersion),
                        Misc.GetHardwareId(),
                        traffic, lang);

                    client.DownloadData(info_url);
                }
            }
            catch { }
        }

        /// <summary>
        /// With commands ready and no cancel, it may append a change of directory and a relaunch
        /// with the updated flags, then starts the batch; otherwise it tries a non-recursive
        /// Directory.Delete, which succeeds only on an empty staging folder.
        /// </summary>
        void Application_ApplicationExit(object sender, EventArgs e) {
            if (batchCommands != null && !canceled) {
                if (restartApplication) {
                    batchCommands.Add(@"cd """ + Environment.CurrentDirectory + @"""");
                    batchCommands.Add(@"""" + Application.ExecutablePath + @""" -selfstart selfstart -updated updated");
                }

                var procInfo = createBatchCommands(2, batchCommands.ToArray());
                System.Diagnostics.Process.Start(procInfo);
            }
            else {
                try { Directory.Delete(TEMP_DIR); }
                catch { }
            }

            Dispose();
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file, which is renamed to .bat. "ping -n 2
        /// localhost" pauses about one second so the exiting program releases its files first, and
        /// the script deletes itself at the end. The process runs without a shell or window.
        /// </summary>
        private static System.Diagnostics.ProcessStartInfo createBatchCommands(int delay, params string[] commands) {
            string batFile = Path.GetTempFileName();
            File.Move(batFile, batFile + ".bat");
            batFile += ".bat";

            System.Text.StringBuilder batFileText = new System.Text.StringBuilder();
            batFileText.AppendLine("@echo off");
            batFileText.AppendLine(string.Format("ping -n {0} localhost", delay));
            batFileText.AppendLine("cls");
            for (int i = 0; i < commands.Length; ++i) batFileText.AppendLine(commands[i]);
            batFileText.AppendLine(string.Format("ping -n {0} localhost", 1));
            batFileText.AppendLine(@"del """ + batFile + @"""");
            batFileText.AppendLine("exit");

            File.WriteAllText(batFile, batFileText.ToString());

            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo(batFile);
            processInfo.WorkingDirectory = Path.GetDirectoryName(batFile);
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;

            return processInfo;
        }
    }
}
