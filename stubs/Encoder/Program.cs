// Stand-in for clientserver.exe, the native encoder (renderer) that Obratia.Episode.Engine runs.
// It takes Engine's command line (-i licence -r -m -l 2 4 -n input -o output -x setting -u port
// [-s scratch]), copies the input to the output, sends the progress (percent, as a float in this
// machine's byte order) to 127.0.0.1:port over UDP, and exits with the codes Engine maps:
// 0 done, 167 input file not found, 168 output file not written. It does not encode.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Obratia.Stubs.Encoder
{
    static class Program
    {
        const int ecIN_FILE_NOT_FOUND = 167;
        const int ecOUT_FILE_WRITE = 168;

        static int Main(string[] args)
        {
            string input = null, output = null;
            int port = 0;
            for (int i = 0; i < args.Length - 1; i++)
            {
                switch (args[i])
                {
                    case "-n": input = args[++i]; break;
                    case "-o": output = args[++i]; break;
                    case "-u": port = int.Parse(args[++i]); break;
                }
            }

            if (input == null || !File.Exists(input))
            {
                Console.Error.WriteLine("error: input file not found: " + input);
                return ecIN_FILE_NOT_FOUND;
            }

            using (UdpClient udp = new UdpClient())
            {
                IPEndPoint progress = new IPEndPoint(IPAddress.Loopback, port);
                try
                {
                    using (FileStream from = File.OpenRead(input))
                    using (FileStream to = File.Create(output))
                    {
                        byte[] buffer = new byte[64 * 1024];
                        long total = Math.Max(from.Length, 1), done = 0;
                        int read;
                        while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            to.Write(buffer, 0, read);
                            done += read;
                            byte[] datagram = BitConverter.GetBytes((float)(done * 100.0 / total));
                            udp.Send(datagram, datagram.Length, progress);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Console.Error.WriteLine("error: " + e.Message);
                    return ecOUT_FILE_WRITE;
                }
            }
            return 0;
        }
    }
}
