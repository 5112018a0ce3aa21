/*
 * Runs a framed request/reply protocol over one TCP socket. A caller runs Connect and then Start,
 * which launches a background reader thread. Send and SendSync write frames through WritePacket
 * under a write lock, and the reader decodes frames with ReadPacket. A Reply whose id matches a
 * pending SendSync goes to that caller's Waiter; every other packet goes through Dispatch to the
 * events, and "state.job" packets are also merged into jobState. Stop, called by the user or by
 * the reader when its stream ends or fails, closes the socket and releases every pending waiter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Obratia.Outrun
{
    /// <summary>
    /// TCP client of the cluster protocol. Each packet is a frame: int32 length (big-endian) of what
    /// follows, then the PacketType byte, an int32 request id, the command name and the Properties
    /// body, both in the binary codec. A request gets a new id; the server answers with a Reply
    /// carrying that id. Notifications carry id 0.
    /// </summary>
    public class ClusterConnection : IDisposable
    {
        public delegate void ConnectedHandler(ClusterConnection aClusterConnection);
        public delegate void DisconnectHandler(ClusterConnection aClusterConnection);
        public delegate bool PacketHandler(ClusterConnection aClusterConnection, PacketType aType, string aName, Properties aProps);
        public delegate void ConnetionLogEntryHandler(string aMessage);
        public delegate void StatusUpdateHandler(ClusterConnection aClusterConnection, Properties aProps);
        public delegate void StateUpdateItemHandler(ClusterConnection aClusterConnection, string aId, Properties aProps);

        /// <summary>
        /// OnConnected is raised on the thread that calls Start. The packet and status events are
        /// raised on the reader thread. OnDisconnect is raised on whichever thread runs Stop, which
        /// is the reader's own thread when the stream ends.
        /// </summary>
        public event ConnectedHandler OnConnected;
        public event DisconnectHandler OnDisconnect;
        public event PacketHandler OnPacketReceived;
        public event ConnetionLogEntryHandler OnConnectionLogEntry;
        public event StatusUpdateHandler OnBonjourStatusUpdate;
        public event StatusUpdateHandler OnMonitorLogUpdate;
        public event StatusUpdateHandler OnMonitorStatusUpdate;
        public event StatusUpdateHandler OnTaskStatusUpdate;
        public event StatusUpdateHandler OnWorkflowStatusUpdate;
        public event StateUpdateItemHandler OnStateJobUpdated;

        /// <summary>
        /// The last state of each job, merged from the "state.job" notifications (keyed by their "id").
        /// </summary>
        public readonly Dictionary<string, Properties> jobState = new Dictionary<string, Properties>();

        public bool UserDisconnect { get; set; }

        /// <summary>
        /// One pending SendSync. The reader stores Reply and then sets Done; Stop sets Done without
        /// a reply, so Reply stays null.
        /// </summary>
        class Waiter
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public Properties Reply;
        }

        readonly bool trackJobState;
        /// <summary>
        /// Keeps frames from concurrent Send and SendSync calls from interleaving on the stream;
        /// reads need no lock because only the reader thread reads.
        /// </summary>
        readonly object writeLock = new object();
        /// <summary>
        /// Pending SendSync calls by request id. Guarded by locking the dictionary itself, since
        /// SendSync callers, the reader and Stop all touch it.
        /// </summary>
        readonly Dictionary<int, Waiter> waiters = new Dictionary<int, Waiter>();
        /// <summary>
        /// Raised atomically before each send, so the first request gets id 1 and differs from the
        /// 0 that notifications carry.
        /// </summary>
        int lastId;
        TcpClient client;
        NetworkStream stream;
        Thread reader;
        string endPoint = "";

        public ClusterConnection() : this(true)
        {
        }

        /// <param name="aTrackJobState">false: keep no jobState mirror (a one-shot admin connection).</param>
        public ClusterConnection(bool aTrackJobState)
        {
            trackJobState = aTrackJobState;
        }

        /// <summary>
        /// Opens the TCP connection; throws when nothing listens there.
        /// </summary>
        public void Connect(string aHost, string aPort)
        {
            endPoint = aHost + ":" + aPort;
            // int.Parse throws on a non-numeric port; this constructor resolves the host and
            // connects before returning.
            client = new TcpClient(aHost, int.Parse(aPort));
            stream = client.GetStream();
            Log("Connected to " + endPoint);
        }

        /// <summary>
        /// Starts reading packets and raises OnConnected; throws when not connected.
        /// </summary>
        public void Start()
        {
            if (stream == null)
                throw new InvalidOperationException("Not connected to " + endPoint);
            reader = new Thread(ReadLoop);
            // A background thread does not keep the process alive once the GUI exits.
            reader.IsBackground = true;
            reader.Start();
            // The reader is already running here, so packets may be dispatched before OnConnected
            // handlers finish.
            if (OnConnected != null)
                OnConnected(this);
        }

        /// <summary>
        /// Closes the connection, raises OnDisconnect once and wakes waiting SendSync calls (they return null).
        /// </summary>
        public void Stop()
        {
            // Only the first caller gets the client back; later calls, such as the reader's after
            // a user Stop, return at once, so OnDisconnect is raised once.
            TcpClient c = Interlocked.Exchange(ref client, null);
            if (c == null)
                return;
            // Closing the socket makes the reader's blocking read end or throw, so ReadLoop leaves
            // its loop and calls Stop, which then returns at the exchange.
            c.Close();
            // Later Write calls see null and throw InvalidOperationException.
            stream = null;
            Log("Disconnected from " + endPoint);
            if (OnDisconnect != null)
                OnDisconnect(this);
            lock (waiters)
            {
                // Each waiting SendSync wakes and returns its Reply, which is still null.
                foreach (Waiter w in waiters.Values)
                    w.Done.Set();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public void Send(PacketType aType, string aName, Properties aProps)
        {
            // An id is used but no waiter is registered, so a Reply carrying it falls through to
            // Dispatch.
            Write(aType, Interlocked.Increment(ref lastId), aName, aProps);
        }

        public Properties SendSync(PacketType aType, string aName, Properties aProps)
        {
            // -1 is Timeout.Infinite for WaitOne.
            return SendSync(aType, aName, aProps, -1);
        }

        /// <summary>
        /// Sends a request and waits for its reply: null once aMilliTimeout passes (-1 waits without
        /// limit) or the connection closes.
        /// </summary>
        public Properties SendSync(PacketType aType, string aName, Properties aProps, int aMilliTimeout)
        {
            int id = Interlocked.Increment(ref lastId);
            Waiter w = new Waiter();
            // Registered before the write so that a reply arriving right after it finds its
            // waiter.
            lock (waiters)
                waiters[id] = w;
            try
            {
                Write(aType, id, aName, aProps);
                // A timeout and a Stop both leave Reply null, so the caller cannot tell them
                // apart.
                w.Done.WaitOne(aMilliTimeout);
                return w.Reply;
            }
            finally
            {
                // Runs even when Write throws; a reply that arrives after removal goes to Dispatch
                // instead.
                lock (waiters)
                    waiters.Remove(id);
            }
        }

        /// <summary>
        /// Logs in with "admin.login"; the reply, or one holding "error" when none comes within aTimeoutSeconds.
        /// </summary>
        public Properties LoginSync(string aUser, string aPassword, int aTspVersion, string aClientId, int aTimeoutSeconds)
        {
            Properties p = new Properties();
            p.set("username", aUser);
            p.set("password", CreateEncodedPassword(aPassword));
            p.set("tsp", aTspVersion);
            p.set("client-id", aClientId);
            // Seconds become milliseconds, e.g. 10 gives 10000.
            Properties reply = SendSync(PacketType.Command, "admin.login", p, aTimeoutSeconds * 1000);
            if (reply == null)
            {
                reply = new Properties();
                reply.set("error", "no reply to login from " + endPoint);
            }
            return reply;
        }

        /// <summary>
        /// The password as sent on the wire: base64 of its UTF-8 SHA-256 hash, so it never travels in clear.
        /// </summary>
        public string CreateEncodedPassword(string aPassword)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(aPassword)));
        }

        public static IPAddress ParseIPAddress(string aHost)
        {
            IPAddress address;
            return IPAddress.TryParse(aHost, out address) ? address : null;
        }

        public override string ToString()
        {
            return "ClusterConnection " + endPoint;
        }

        void Write(PacketType aType, int aId, string aName, Properties aProps)
        {
            // The local copy keeps a concurrent Stop from changing the stream between the null
            // check and the write.
            NetworkStream s = stream;
            if (s == null)
                throw new InvalidOperationException("Not connected to " + endPoint);
            lock (writeLock)
                WritePacket(s, aType, aId, aName, aProps);
        }

        void ReadLoop()
        {
            // Captured once, so Stop clearing the field does not affect the loop already running.
            NetworkStream s = stream;
            try
            {
                PacketType type;
                int id;
                string name;
                Properties props;
                // ReadPacket returns false when the peer closes between frames. An end inside a
                // frame, or a socket closed by Stop, throws into the catch. Both paths reach Stop.
                while (ReadPacket(s, out type, out id, out name, out props))
                {
                    Waiter w = null;
                    // Only Reply packets are matched against waiters; other types go to Dispatch
                    // whatever their id.
                    if (type == PacketType.Reply)
                        lock (waiters)
                            waiters.TryGetValue(id, out w);
                    if (w != null)
                    {
                        w.Reply = props;
                        w.Done.Set();
                    }
                    else
                        Dispatch(type, name, props);
                }
            }
            catch (Exception e)
            {
                Log("Read from " + endPoint + " ended: " + e.Message);
            }
            Stop();
        }

        /// <summary>
        /// Hands a packet that answers no SendSync to OnPacketReceived, then by name to its status event.
        /// </summary>
        void Dispatch(PacketType aType, string aName, Properties aProps)
        {
            Log("Received " + aType + " " + aName);
            try
            {
                // The named status event below fires whatever OnPacketReceived returns.
                if (OnPacketReceived != null)
                    OnPacketReceived(this, aType, aName, aProps);
                StatusUpdateHandler handler = null;
                switch (aName)
                {
                    case "status.bonjour": handler = OnBonjourStatusUpdate; break;
                    case "status.monitor-log": handler = OnMonitorLogUpdate; break;
                    case "status.monitors": handler = OnMonitorStatusUpdate; break;
                    case "status.tasks": handler = OnTaskStatusUpdate; break;
                    case "status.workflows": handler = OnWorkflowStatusUpdate; break;
                    case "state.job":
                        // A notification without "id" is filed under the empty key.
                        string id = aProps.getString("id", "");
                        // The public dictionary is locked on itself while the reader thread
                        // updates it.
                        if (trackJobState)
                            lock (jobState)
                            {
                                // An entry is created the first time an id is seen; after that,
                                // each notification for that id is merged into it.
                                if (!jobState.ContainsKey(id))
                                    jobState[id] = new Properties();
                                jobState[id].merge(aProps);
                            }
                        if (OnStateJobUpdated != null)
                            OnStateJobUpdated(this, id, aProps);
                        break;
                }
                if (handler != null)
                    handler(this, aProps);
            }
            catch (Exception e)
            {
                // Catching here keeps a throwing handler from ending the read loop.
                Log("Handler for " + aName + " failed: " + e);
            }
        }

        void Log(string aMessage)
        {
            if (OnConnectionLogEntry != null)
                OnConnectionLogEntry(aMessage);
        }

        /// <summary>
        /// Writes one frame; the server side uses it too.
        /// </summary>
        public static void WritePacket(Stream aStream, PacketType aType, int aId, string aName, Properties aProps)
        {
            MemoryStream body = new MemoryStream();
            // Four placeholder bytes reserve the length prefix, which is filled in once the body
            // size is known.
            body.Write(new byte[4], 0, 4);
            body.WriteByte((byte)aType);
            // HostToNetworkOrder gives big-endian bytes on any host, e.g. id 1 is written as 00 00
            // 00 01.
            body.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(aId)), 0, 4);
            new PropertyString(aName).encode(body);
            (aProps ?? new Properties()).encode(body);
            body.Position = 0;
            // The prefix counts the bytes after itself: a 20-byte buffer gets a length of 16.
            body.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)body.Length - 4)), 0, 4);
            // GetBuffer can be longer than the data, so only Length bytes are sent.
            aStream.Write(body.GetBuffer(), 0, (int)body.Length);
            aStream.Flush();
        }

        /// <summary>
        /// Reads one frame; false when the stream ends between frames.
        /// </summary>
        public static bool ReadPacket(Stream aStream, out PacketType aType, out int aId, out string aName, out Properties aProps)
        {
            aType = PacketType.Unknown;
            aId = 0;
            aName = null;
            aProps = null;
            byte[] header = new byte[4];
            if (!ReadFully(aStream, header))
                return false;
            // The frame buffer is sized from the big-endian length prefix.
            byte[] frame = new byte[IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0))];
            // The stream ending inside a frame is an error, unlike an end between frames.
            if (!ReadFully(aStream, frame))
                throw new EndOfStreamException();
            MemoryStream body = new MemoryStream(frame);
            aType = (PacketType)body.ReadByte();
            // The header array is reused to read the four id bytes.
            body.Read(header, 0, 4);
            aId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
            PropertyString name = new PropertyString();
            name.decode(body);
            aName = name.ToString();
            aProps = new Properties();
            aProps.decode(body);
            return true;
        }

        static bool ReadFully(Stream aStream, byte[] aBuffer)
        {
            int done = 0;
            while (done < aBuffer.Length)
            {
                // Read may return fewer bytes than asked, so the loop continues until the buffer
                // is full; zero means the stream ended.
                int n = aStream.Read(aBuffer, done, aBuffer.Length - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }
    }
}
