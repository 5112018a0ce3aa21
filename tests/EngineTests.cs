using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Obratia.Episode;
using Xunit;

namespace Obratia.Tests
{
    // Engine runs the encoder stand-in stubs/Encoder (clientserver.exe, copied beside the tests).
    public class EngineTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly FileInfo setting;
        readonly List<float> progress = new List<float>();
        readonly ManualResetEvent ended = new ManualResetEvent(false);
        EngineState last;

        public EngineTests()
        {
            Directory.CreateDirectory(dir);
            setting = new FileInfo(Path.Combine(dir, "setting.xml"));
            File.WriteAllText(setting.FullName, "<setting/>");
            Engine.Path = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        Engine Run(string input, string output)
        {
            var engine = new Engine();
            engine.ProgressChanged += (e, p) => { lock (progress) progress.Add(p); };
            engine.StateChanged += (e, s) => { last = s; if (s == EngineState.Complete || s == EngineState.Failed) ended.Set(); };
            engine.Invoke(input, output, setting);
            Assert.True(ended.WaitOne(30000), "encoder did not end");
            return engine;
        }

        // For what Engine does on its own threads after the state change.
        static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        // The local addresses of the UDP sockets bound to 127.0.0.1 on this machine.
        static HashSet<string> LoopbackUdpSockets()
        {
            var sockets = new HashSet<string>();
            foreach (string line in File.ReadAllLines("/proc/net/udp"))
            {
                string local = line.Trim().Split(' ')[1];
                if (local.StartsWith("0100007F:"))
                    sockets.Add(local);
            }
            return sockets;
        }

        [Fact]
        public void InvokeEncodesTheInputToTheOutputAndReportsProgress()
        {
            string input = Path.Combine(dir, "in.mov"), output = Path.Combine(dir, "out.mp4");
            var data = new byte[200 * 1024];
            new Random(5).NextBytes(data);
            File.WriteAllBytes(input, data);

            var sockets = LoopbackUdpSockets();
            var engine = Run(input, output);

            Assert.Equal(EngineState.Complete, last);
            Assert.Equal(0, engine.ExitCode);
            Assert.Equal(100f, engine.Progress);
            // Besides the 0 at the start and the 100 at exit, the encoder's datagrams are reported
            // (its last one, 100, is taken even after the exit).
            Assert.True(Eventually(() => { lock (progress) return progress.Count > 2; }));
            // The progress socket is closed once the encoder has exited.
            Assert.True(Eventually(() => LoopbackUdpSockets().IsSubsetOf(sockets)));
            lock (progress) Assert.DoesNotContain(progress, p => p < 0 || p > 100);
            Assert.Equal(data, File.ReadAllBytes(output));
        }

        [Fact]
        public void MissingInputFailsWithTheMappedMessage()
        {
            var engine = Run(Path.Combine(dir, "missing.mov"), Path.Combine(dir, "out.mp4"));

            Assert.Equal(EngineState.Failed, last);
            Assert.Equal("file not found", engine.ErrorMessage);
        }

        [Fact]
        public void EmptyOutputIsDeleted()
        {
            string input = Path.Combine(dir, "empty.mov"), output = Path.Combine(dir, "out.mp4");
            File.WriteAllBytes(input, new byte[0]);

            Run(input, output);

            Assert.Equal(EngineState.Complete, last);
            // The empty output is deleted just after the state change, on the reader thread.
            Assert.True(Eventually(() => !File.Exists(output)));
        }

        [Fact]
        public void MissingSettingIsRefusedBeforeTheEncoderStarts()
        {
            var engine = new Engine();
            Assert.Throws<FileNotFoundException>(() => engine.Invoke("in.mov", "out.mp4", new FileInfo(Path.Combine(dir, "none.xml"))));
            Assert.False(engine.HasExited);
        }
    }
}
