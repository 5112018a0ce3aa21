/*
 * Runs ClusterConnection against a one-client TCP server on the loopback address. In each test the
 * server task reads the client's first packet, checks that it is an admin.login command, and then
 * stays silent, answers or closes. The tests expect three things: SendSync gives null after its
 * timeout or when the server closes, a reply reaches the request whose id it carries while other
 * packets go to OnPacketReceived, and OnDisconnect fires. Handlers are attached before Start, and
 * Start comes before any send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obratia.Outrun;
using Xunit;

namespace Obratia.Tests
{
    public class ClusterConnectionTests
    {
        /// <summary>
        /// Connects a ClusterConnection to a one-client server on 127.0.0.1:0 that runs serve.
        /// </summary>
        static ClusterConnection Connect(Action<NetworkStream> serve, out Task server)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint once
            // the listener has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server accepts one client, runs serve, then stops listening, so each test needs
            // its own listener.
            server = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                    serve(client.GetStream());
                listener.Stop();
            });
            var connection = new ClusterConnection();
            // The listener is already started, so this connect is queued in its backlog even if
            // the server task has not reached AcceptTcpClient yet.
            connection.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            return connection;
        }

        /// <summary>
        /// Fails the test unless the first packet is an admin.login command; id returns the request
        /// id that a matching reply must carry.
        /// </summary>
        static Properties Read(NetworkStream stream, out int id)
        {
            PacketType type;
            string name;
            Properties props;
            Assert.True(ClusterConnection.ReadPacket(stream, out type, out id, out name, out props));
            Assert.Equal(PacketType.Command, type);
            Assert.Equal("admin.login", name);
            return props;
        }

        [Fact]
        public async Task SendSyncWithNoAnswerReturnsNullAfterItsTimeout()
        {
            Task server;
            int id;
            // The server waits on done, so it neither answers nor closes before the client times
            // out, and the null can only come from the 300 ms timeout.
            using (var done = new System.Threading.ManualResetEventSlim())
            using (var connection = Connect(s => { Read(s, out id); done.Wait(); }, out server))
            {
                connection.Start();
                var clock = Stopwatch.StartNew();
                var args = new Properties();
                args.set("username", "u");
                Assert.Null(connection.SendSync(PacketType.pkt_Command, "admin.login", args, 300));
                // The lower bound leaves a few milliseconds of timer slack under 300; the upper
                // bound only catches a hang.
                Assert.InRange(clock.ElapsedMilliseconds, 290, 5000);
                done.Set();
                await server;
            }
        }

        [Fact]
        public async Task ReplyGoesToItsRequestAndOtherPacketsToTheEvents()
        {
            Task server;
            var seen = new List<string>();
            var connection = Connect(s =>
            {
                int id;
                var args = Read(s, out id);
                var state = new Properties();
                state.set("id", "j1");
                state.set("progress", 50);
                // The server sends a notification, then a reply with id + 1 that matches no
                // request, then the real reply; the expected order of seen follows this order.
                ClusterConnection.WritePacket(s, PacketType.Notification, 0, "state.job", state);
                ClusterConnection.WritePacket(s, PacketType.Reply, id + 1, "admin.login", new Properties());
                var reply = new Properties();
                // Echoing the username as node-id shows that the reply LoginSync returns is the
                // one answering this request.
                reply.set("node-id", args.getString("username", ""));
                ClusterConnection.WritePacket(s, PacketType.Reply, id, "admin.login", reply);
                // ReadByte blocks until the client closes, so the disconnect in seen comes after
                // Stop and Dispose, not before the login.
                s.ReadByte(); // waits for the client to close
            }, out server);
            connection.OnPacketReceived += (c, type, name, props) => { seen.Add((type == PacketType.NOTE ? "NOTE " : type == PacketType.ERROR ? "ERROR " : "? ") + name); return true; };
            connection.OnStateJobUpdated += (c, id, props) => seen.Add("job " + id);
            connection.OnDisconnect += c => seen.Add("disconnect");
            connection.Start();

            var result = connection.LoginSync("u@host", "", 1, "client", 5);

            Assert.Equal("u@host", result.getString("node-id", ""));
            Assert.Equal(50, connection.jobState["j1"].getInt("progress", 0));
            connection.Stop();
            connection.Dispose();
            await server;
            Assert.Equal(new[] { "NOTE state.job", "job j1", "ERROR admin.login", "disconnect" }, seen);
        }

        [Fact]
        public async Task SendSyncReturnsNullWhenTheServerCloses()
        {
            Task server;
            int id;
            var disconnects = 0;
            // The server returns right after reading the request, closing the socket, so SendSync
            // with its default timeout is expected to get null from the disconnect.
            using (var connection = Connect(s => Read(s, out id), out server))
            {
                connection.OnDisconnect += c => disconnects++;
                connection.Start();
                Assert.Null(connection.SendSync(PacketType.COMMAND, "admin.login", new Properties()));
                await server;
            }
            // Checked after Dispose: one OnDisconnect is expected even though both the server's
            // close and Dispose end the connection.
            Assert.Equal(1, disconnects);
        }
    }
}
