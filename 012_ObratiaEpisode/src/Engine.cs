/*
 * Runs the external program clientserver.exe, found under the static Path, as a child process and
 * reports its state, progress and log output through events. Invoke binds a loopback UDP socket
 * and passes its port to the child, which sends progress as datagrams handled by ProgressCallback;
 * a background thread reads the child's stderr for log lines and error text. When stderr closes,
 * that thread waits for the exit, sends an empty datagram to end the receive loop and calls
 * ProcessExited, which maps the exit code to Complete or Failed with a message. Pause and Resume
 * suspend and resume the child's threads through kernel32, and Terminate kills the child. Events
 * are raised on the caller's thread, the reader thread and the socket callback's thread, so
 * handlers must not assume one thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using Obratia.Outrun.Utilities.FileManagement;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Episode
{
    /// <summary>
    /// Encapsulates an encoding process.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Handler signatures for the three public events; each passes the engine itself so one
        /// handler can serve several engines.
        /// </summary>
        public delegate void StateChangedHandler(Engine engine, EngineState state);
        public delegate void ProgressChangedHandler(Engine engine, float progress);
        public delegate void LogHandler(Engine engine, string log);

        /// <summary>
        /// Exit codes of the child process, looked up only in ProcessExited's switch to choose the
        /// ErrorMessage text; codes 3 and 166 share one case there.
        /// </summary>
        private const int ecUTHROWN_EXCEPTION = 3;
        private const int ecUNHANDLED_EXCEPTION = 166;
        private const int ecIN_FILE_NOT_FOUND = 167;
        private const int ecOUT_FILE_WRITE = 168;
        private const int ecIN_FILE_OPEN = 169;
        private const int ecIN_FILE_WRITE = 170;
        private const int ecIN_FILE_READ = 171;
        private const int ecIN_DIR_NOT_FOUND = 172;
        private const int ecOUT_DIR_WRITE = 173;
        private const int ecIN_DIR_OPEN = 174;
        private const int ecIN_DIR_READ = 175;
        private const int ecBadLicense = 176;
        private const int ecMaxCpu = 177;
        private const int ecMaxClients = 178;
        private const int ecMaxClientCpu = 179;
        private const int ecLoadComponent = 180;
        private const int ecInitComponent = 181;
        private const int ecPreflightComponent = 182;
        private const int ecConfigureComponent = 183;
        private const int ecStartComponent = 184;
        private const int ecJoinComponent = 185;
        private const int ecDestroyComponent = 186;
        private const int ecJobDied = 187;
        private const int ecNoComponents = 188;
        private const int ecChainDone = 189;
        private const int ecSettingParse = 190;
        private const int ecInputMetaParse = 191;
        private const int ecImporterNotFound = 192;
        private const int ecExporterNotFound = 193;
        private const int ecDecoderNotFound = 194;
        private const int ecEncoderNotFound = 195;
        private const int ecFilterNotFound = 196;
        private const int ecConverterNotFound = 197;
        private const int ecPacketizerNotFound = 198;
        private const int ecMovieNoValidTracks = 199;
        private const int ecOutputMetaFail = 200;
        private const int ecLoadDTD = 201;
        private const int ecValidateXML = 202;
        private const int ecUnresolvedSymbolicLink = 203;
        private const int ecQuickTimeInit = 204;

        /// <summary>
        /// Shared by every Engine instance, so setting Path changes where all later Invoke calls
        /// look for the executable.
        /// </summary>
        static string path;
	    /// <summary>
	    /// NaN until the first progress report of a run; Invoke resets it to NaN at the start of
	    /// each run.
	    /// </summary>
	    float progress = float.NaN;
        /// <summary>
        /// Wall-clock run time of the last finished run, set in ProcessExited from the process's
        /// start and exit times; zero until then.
        /// </summary>
        public TimeSpan time = TimeSpan.Zero;
        Process process;
        Socket socket;
        /// <summary>
        /// Win32 thread access rights for OpenThread; only SUSPEND_RESUME is used, which is the
        /// right SuspendThread and ResumeThread need on the handle.
        /// </summary>
        [Flags]
        enum ThreadAccess : int
        {
            TERMINATE = (0x0001),
            SUSPEND_RESUME = (0x0002),
            GET_CONTEXT = (0x0008),
            SET_CONTEXT = (0x0010),
            SET_INFORMATION = (0x0020),
            QUERY_INFORMATION = (0x0040),
            SET_THREAD_TOKEN = (0x0080),
            IMPERSONATE = (0x0100),
            DIRECT_IMPERSONATION = (0x0200),
            SYNCHRONIZE = 0x100000               
        }

        /// <summary>
        /// OpenThread returns a zero handle on failure; every non-zero handle it returns must be
        /// released with CloseHandle, which Pause and Resume do in their finally blocks.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenThread(ThreadAccess access, bool inhert, int identifier);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll")]
        private static extern int SuspendThread(IntPtr handle);
        [DllImport("kernel32.dll")]
        private static extern int ResumeThread(IntPtr handle);
        /// <summary>
        /// Receive buffer shared by every receive on the progress socket; only its first four bytes
        /// are read, and each datagram overwrites the last.
        /// </summary>
        byte[] buffer;
        EngineState state;
        string error;
        private string currentOutputPath = "";
      
        /// <summary>
        /// Fires when the encoding state changes.
        /// </summary>
	    public event StateChangedHandler StateChanged;

        /// <summary>
        /// Fires when the encoding progress changes.
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        /// <summary>
        /// Fires when the encoding has log output.
        /// </summary>
        public event LogHandler Log;

        /// <summary>
        /// Constructs a new encoder.
        /// </summary>
        public Engine()
        {
            // 256 bytes is more than the four-byte progress value needs, so a longer datagram
            // still fits.
            buffer = new byte[256];
        }

        /// <summary>
        /// Gets or sets the root path to the encoder executables.
        /// </summary>
        public static string Path
        {
            get
            {
                // Null until set; Invoke throws InvalidOperationException while it is null.
                return Engine.path;
            }
            set
            {
                Engine.path = value;
            }
        }

        /// <summary>
        /// Gets the current encoding state.
        /// </summary>
        public EngineState State
        {
            get { return state; }
        }

        /// <summary>
        /// Gets the current encoding progress.
        /// </summary>
        public float Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// Gets the error message if the encoding has failed.
        /// </summary>
        public string ErrorMessage
        {
            get { return error; }
        }
		/// <summary>
        /// Returns TRUE if the encoder has exited.
        /// </summary>
        public bool HasExited
        {
            get
            {
                // False before the first Invoke, as there is no process yet.
                if (process == null)
                    return false;
                return process.HasExited;
            }
        }

        /// <summary>
        /// Gets the encoder exit code.
        /// </summary>
        public int ExitCode
        {
            get
            {
                // -1 stands for "no process yet"; once a process exists this reads
                // Process.ExitCode, which throws if the child is still running.
                if (process == null)
                    return -1;
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Encodes the input to the output using the settings.
        /// </summary>
        /// <param name="input">The input path.</param>
        /// <param name="output">The output path.</param>
        /// <param name="setting">The settings file.</param>
        public void Invoke(string input, string output, FileInfo setting)
        {
            // 255 is passed as the license value when none is given; it goes to the child after -i
            // like any other license.
            Invoke(input, output, setting, 255);
        }

        /// <summary>
        /// Encodes the input to the output using the settings.
        /// </summary>
        /// <param name="input">The input path.</param>
        /// <param name="output">The output path.</param>
        /// <param name="setting">The settings file.</param>
        /// <param name="license">The client license.</param>
        public void Invoke(string input, string output, FileInfo setting, uint license)
        {
            // A null scratch path leaves the -s argument off the command line.
            Invoke(input, output, setting, license, null);
        }

        /// <summary>
        /// Runs on the thread started by Invoke and blocks until the child ends, so it must not be
        /// called directly on a caller's thread.
        /// </summary>
        public void readDataFunction()
        {
                string stdoutx;
                // ReadLine returns null only once stderr is closed, which happens as the process
                // ends; the exit itself is waited for below.
                while((stdoutx = process.StandardError.ReadLine()) != null)
                {
                    // The check is case-sensitive, so a line with "*** ERROR ***:" never matches
                    // here and falls to the second branch. Text after the first colon becomes the
                    // message, e.g. "job error: bad size" gives "bad size".
                    if (stdoutx.Contains("error:"))
                    {
                        // A later matching line overwrites an earlier one, so the last error line
                        // of the run is what ErrorMessage reports.
                        error = stdoutx.Substring(stdoutx.IndexOf(':') + 1).Trim();
                    }
                    else if (stdoutx.Contains("*** ERROR ***:"))
                    {
                        // 14 is the length of "*** ERROR ***:", so the substring starts just after
                        // the marker, e.g. "*** ERROR ***: disk full\"" gives "disk full\"" before
                        // the quote is removed below.
                        error = stdoutx.Substring(stdoutx.IndexOf("*** ERROR ***:") + 14).Trim();
                        // Only a trailing quote is removed; a leading quote, if any, stays in the
                        // message.
                        if (error.EndsWith("\""))
                        {
                            error = error.Substring(0, error.Length - 1);
                        }
                    }
                    // Every line is forwarded, error lines included, on this reader thread.
                    if (Log != null)
                    {
                        Log(this, stdoutx);
                    }
                }

                // stderr closing does not guarantee the process object has its exit code yet;
                // waiting here makes ExitCode and ExitTime readable in ProcessExited.
                process.WaitForExit();
                // An empty datagram to the progress socket, queued after all of the child's
                // progress, has the receive close the socket once that progress is taken.
                socket.SendTo(new byte[0], socket.LocalEndPoint);
                // Called directly rather than through the Process.Exited event, so the final state
                // is set only after all stderr lines have been handled.
                ProcessExited(process, null);

            
        }

        /// <summary>
        /// Encodes the input to the output using the settings.
        /// </summary>
        /// <param name="input">The input path.</param>
        /// <param name="output">The output path.</param>
        /// <param name="setting">The settings file.</param>
        /// <param name="license">The client license.</param>
        /// <param name="scratch">The scratch path.</param>
        public void Invoke(string input, string output, FileInfo setting, uint license, string scratch)
        {
            // Kept so ProcessExited can check this run's output file for zero length once the
            // child ends.
            this.currentOutputPath = output;
            if (path == null)
                throw new InvalidOperationException("Engine root path not set.");
            // Clearing progress and error first means state from an earlier run on this engine
            // never leaks into the new one.
            progress = float.NaN;
            error = null;
            // OnStateChanged raises StateChanged only if the state really changes, so a second
            // Idle in a row is silent.
            OnStateChanged(EngineState.Idle);
            // Checked before any socket or process is created, so a missing setting file leaves
            // nothing running; it is also written to the console before the exception.
            if (!setting.Exists)
            {
                Console.WriteLine("Engine.Execute: setting file '{0}' not found.", setting.FullName);
                throw new FileNotFoundException("Engine settings not found.", setting.FullName);
            }

            // Port 0 lets the operating system pick a free loopback port; reading LocalEndPoint
            // back gives the real port, which reaches the child after -u.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, 0);
            socket.Bind(endPoint);
            endPoint = socket.LocalEndPoint as IPEndPoint;
            // The socket is bound and receiving before the child starts, so the port exists and is
            // being read from the first datagram the child sends.
            socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, ProgressCallback, socket);

            process = new Process();
            process.StartInfo.FileName = System.IO.Path.Combine(path, "clientserver.exe");
            // Placeholder {4} is the license, {3} the progress port; input, output and setting are
            // quoted so paths with spaces stay one argument each. The setting FileInfo is
            // formatted through its ToString.
            process.StartInfo.Arguments = string.Format("-i {4} -r -m -l 2 4 -n \"{0}\" -o \"{1}\" -x \"{2}\" -u {3}", input, output, setting, endPoint.Port, license);
            if (scratch != null)
			    process.StartInfo.Arguments += string.Format(" -s \"{0}\"",scratch); 
            // Redirecting stderr requires UseShellExecute to be false; without it Process.Start
            // throws.
            process.StartInfo.CreateNoWindow = true;
			process.StartInfo.UseShellExecute = false; 
			process.StartInfo.RedirectStandardError = true;

            process.Start();


            // The reader thread is started only after Start, because it reads
            // process.StandardError, which exists only once the child is running.
            Thread th = new Thread(readDataFunction);
            th.Start();

            // The 0 progress is sent straight to subscribers without updating the progress field,
            // so Progress stays NaN until the first datagram.
            OnStateChanged(EngineState.Active);
            if (ProgressChanged != null)
                ProgressChanged(this, 0.0f);
        }

        /// <summary>
        /// Pauses the encoding process.
        /// </summary>
        public void Pause()
        {
            // Requires a process from Invoke. Each thread is opened, suspended and closed on its
            // own, so one failing thread is logged and skipped while the rest are still suspended.
            foreach (ProcessThread pt in process.Threads)
            {
                IntPtr pOpenThread = IntPtr.Zero;
                try
                {
                    pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, pt.Id);

                    if (pOpenThread == IntPtr.Zero)
                        continue;

                    // SuspendThread returns the previous suspend count, or -1 on failure. Counts
                    // add up, so calling Pause twice needs Resume twice before a thread runs
                    // again.
                    if (SuspendThread(pOpenThread) == -1)
                        Logger.DebugLog(String.Format("Unable to suspend thread {0}", pt.Id));

                }
                catch (Exception e)
                {
                    Logger.DebugLog(String.Format("Exception occured while suspending thread {0}", pt.Id));
                }
                finally
                {
                    if (pOpenThread != IntPtr.Zero)
                        CloseHandle(pOpenThread);
                }
            }

            // Paused is reported even when some threads could not be suspended.
            OnStateChanged(EngineState.Paused);
        }

        /// <summary>
        /// Resumes the encoding process.
        /// </summary>
        public void Resume()
        {
            foreach (ProcessThread pt in process.Threads)
            {
                IntPtr pOpenThread = IntPtr.Zero;
                try
                {
                    pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, pt.Id);

                    if (pOpenThread == IntPtr.Zero)
                        continue;

                    // ResumeThread lowers the suspend count by one, so it undoes exactly one
                    // earlier SuspendThread on that thread.
                    if (ResumeThread(pOpenThread) == -1)
                        Logger.DebugLog(String.Format("Unable to resume thread {0}", pt.Id));

                }
                catch (Exception e)
                {
                    Logger.DebugLog(String.Format("Exception occured while resuming thread {0}", pt.Id));
                }
                finally
                {
                    if (pOpenThread != IntPtr.Zero)
                        CloseHandle(pOpenThread);
                }
            }

            // Active is reported even if some threads stayed suspended because of an earlier
            // double Pause.
            OnStateChanged(EngineState.Active);
        }

        /// <summary>
        /// Aborts the encoding process.
        /// </summary>
        public void Terminate()
        {
            // Nothing happens before the first Invoke or after the child has ended.
            if (process == null)
                return;
            
            if (process.HasExited)
                return;
            // The killed child's stderr closes, so the reader thread then runs ProcessExited with
            // the child's exit code, as for any other exit.
            process.Kill();
            // Waits at most one second; Terminate returns even if the child has not fully ended by
            // then.
            process.WaitForExit(1000);
        }

        /// <summary>
        /// Raises StateChanged only when the value differs, so repeated calls with the same state
        /// fire once.
        /// </summary>
        private void OnStateChanged(EngineState state)
        {
            if (state != this.state)
            {
                this.state = state;
                if (StateChanged != null)
                    StateChanged(this, this.state);
            }
        }

        private void OnProgressChanged(float progress)
        {
            // While progress is NaN, the less-than test is false, so the first report of a run is
            // always taken; after that a value below the last one is dropped, e.g. 40 then 35
            // keeps 40.
            if (this.progress != float.NaN && progress < this.progress)
                return;
            this.progress = progress;
            if (ProgressChanged != null)
                ProgressChanged(this, this.progress);
        }

        /// <summary>
        /// Each datagram carries the progress as a float in its first four bytes, in this machine's
        /// byte order. Shorter datagrams are ignored. The receive is re-armed after every datagram,
        /// so the callback keeps itself going until the empty datagram sent at the process's exit.
        /// </summary>
        private void ProgressCallback(IAsyncResult result)
        {
            // The run's own socket, as a later Invoke gives the engine a new one.
            Socket socket = (Socket)result.AsyncState;
            // EndReceive returns the datagram's byte count; the empty datagram from the reader
            // thread gives 0.
            int size = socket.EndReceive(result);
            if (size >= Marshal.SizeOf(typeof(float)))
            {
                // The four bytes are read with BitConverter, which uses this machine's byte order,
                // matching the sender only when both use the same order.
                float progress = BitConverter.ToSingle(buffer, 0);
                OnProgressChanged(progress);
            }
            // Both conditions are needed: an empty datagram alone closes the socket only once the
            // child has ended, otherwise the receive is armed again.
            if (size == 0 && process.HasExited)
            {
                socket.Close();
                return;
            }
            socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, ProgressCallback, socket);
        }

        /// <summary>
        /// Runs on the reader thread after the child's exit and stderr are complete; it reads
        /// ExitCode, ExitTime and StartTime, which need the process to have exited.
        /// </summary>
        private void ProcessExited(object sender, EventArgs args)
        {
            string path = this.currentOutputPath;

            // Example: a start at 10:00:00 and an exit at 10:02:30 give a time of 2 minutes 30
            // seconds.
            this.time = new TimeSpan(process.ExitTime.Ticks - process.StartTime.Ticks);

            if (process.ExitCode == 0)
            {
                // Progress goes to 100 before the state changes, so Complete subscribers already
                // see full progress.
                OnProgressChanged(100.0f);
                OnStateChanged(EngineState.Complete);
            }
            else
            {
                switch (process.ExitCode)
                {
                    case ecUTHROWN_EXCEPTION:
                    case ecUNHANDLED_EXCEPTION:
                        // For these codes, error text parsed from stderr is kept when present and
                        // the generic text is used only when none arrived.
                        if (error == null)
                            error = "Unhandled Exception";
                        break;
                    // Every other mapped code replaces any error text read from stderr with its
                    // fixed message.
                    case ecIN_FILE_NOT_FOUND:
                        error = "file not found";
                        break;
                    case ecOUT_FILE_WRITE:
                        error = "failed to create file";
                        break;
                    case -1:
                    case ecIN_FILE_OPEN:
                        error = "failed to open file";
                        break;
                    case ecIN_FILE_WRITE:
                        error = "failed to write to file";
                        break;
                    case ecIN_FILE_READ:
                        error = "failed to read from file";
                        break;
                    case ecIN_DIR_NOT_FOUND:
                        error = "directory not found";
                        break;
                    case ecOUT_DIR_WRITE:
                        error = "failed to create directory";
                        break;
                    case ecIN_DIR_OPEN:
                        error = "failed to open directory";
                        break;
                    case ecIN_DIR_READ:
                        error = "failed to read from directory";
                        break;
                    case ecBadLicense:
                        error = "no vaild license";
                        break;
                    case ecMaxCpu:
                        error = "no license cpu resources";
                        break;
                    case ecMaxClients:
                        error = "machine count exceeds license";
                        break;
                    case ecMaxClientCpu:
                        error = "cpu count exceeds license";
                        break;
                    case ecLoadComponent:
                        error = "failed to load component";
                        break;
                    case ecInitComponent:
                        error = "failed to initialize component";
                        break;
                    case ecPreflightComponent:
                        error = "failed to preflight component";
                        break;
                    case ecConfigureComponent:
                        error = "failed to configure component";
                        break;
                    case ecStartComponent:
                        error = "failed to start component";
                        break;
                    case ecJoinComponent:
                        error = "failed to join component";
                        break;
                    case ecDestroyComponent:
                        error = "failed to destroy component";
                        break;
                    case ecJobDied:
                        error = "job died before finishing";
                        break;
                    case ecNoComponents:
                        error = "no components in chain";
                        break;
                    case ecChainDone:
                        error = "chain optimization failed";
                        break;
                    case ecSettingParse:
                        error = "failed to parse setting";
                        break;
                    case ecInputMetaParse:
                        error = "failed to parse input meta-data";
                        break;
                    case ecImporterNotFound:
                        error = "no importer found";
                        break;
                    case ecExporterNotFound:
                        error = "no exporter found";
                        break;
                    case ecDecoderNotFound:
                        error = "no decoder found";
                        break;
                    case ecEncoderNotFound:
                        error = "no encoder found";
                        break;
                    case ecFilterNotFound:
                        error = "no filter found";
                        break;
                    case ecConverterNotFound:
                        error = "no converter found";
                        break;
                    case ecPacketizerNotFound:
                        error = "no packetizer found";
                        break;
                    case ecMovieNoValidTracks:
                        error = "movie has no valid tracks";
                        break;
                    case ecOutputMetaFail:
                        error = "failed to output meta-data";
                        break;
                    case ecLoadDTD:
                        error = "failed to load dtd";
                        break;
                    case ecValidateXML:
                        error = "failed to validate xml";
                        break;
                    case ecUnresolvedSymbolicLink:
                        error = "failed to resolve symbolic link";
                        break;
                    case ecQuickTimeInit:
                        error = "failed to initialize QuickTime";
                        break;
                    // An unmapped code keeps whatever stderr gave, which may be null, so
                    // ErrorMessage can be null after a failure.
                    default:
                        break;
                }
                // Failed is set only after error is chosen, so StateChanged subscribers can read
                // ErrorMessage at once.
                OnStateChanged(EngineState.Failed);
            }

            // Runs after both outcomes, so a zero-length output file is removed whether the run
            // completed or failed; a missing file is left alone.
            if (File.Exists(path) && new FileInfo(path).Length == 0)
            {
                // file is empty, delete
                FileUtilities.Instance.DeleteFile(path);
            }
        }

        /// <summary>
        /// Has the shape of a DataReceivedEventHandler and parses lines with the same rules as the
        /// reader thread.
        /// </summary>
        private void ProcessDataReceived(object sender, DataReceivedEventArgs args)
        {
            if (args == null)
                return;
            // A null Data marks the end of the stream in DataReceivedEventArgs, so there is no
            // line to handle.
            if (args.Data == null)
                return;
            string line = args.Data;
            // Lower-case "error:" is tested first; a line with the upper-case marker falls to the
            // next branch.
            if (line.Contains("error:"))
            {
                error = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            else if (line.Contains("*** ERROR ***:"))
            {
                // The offset 14 skips the marker, and a trailing quote is dropped as in the reader
                // thread's parsing.
                error = line.Substring(line.IndexOf("*** ERROR ***:") + 14).Trim();
                if (error.EndsWith("\""))
                {
                    error = error.Substring(0, error.Length - 1);
                }
            }
            // Every non-null line reaches Log, whether or not it set the error text.
            if (Log != null)
                Log(this, line);
        }
    }
}
