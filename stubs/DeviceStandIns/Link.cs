// Part of the device stand-ins: the links they serve, a TCP listener on 127.0.0.1 and the streams of a pty, each on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIns
{
    static class Link
    {
        /// <summary>Listens on 127.0.0.1:port (0: a free one); serves each client on its own thread with its network stream.</summary>
        public static TcpListener Listen(int port, Action<Stream> serve) {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Run(() => {
                while (true) {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch { break; }
                    Run(() => { using (client) serve(client.GetStream()); });
                }
            });
            return listener;
        }

        /// <summary>One side of a pty. Read and write get separate streams: a FileStream opened for both writes its read-ahead back to the pty.</summary>
        public static FileStream Open(string ptyPath, FileAccess access) => new FileStream(ptyPath, FileMode.Open, access, FileShare.ReadWrite, 1);

        /// <summary>Serves a pty on a background thread with its read and write streams.</summary>
        public static void Serve(string ptyPath, Action<Stream, Stream> serve) => Run(() => {
            using (var input = Open(ptyPath, FileAccess.Read))
            using (var output = Open(ptyPath, FileAccess.Write)) serve(input, output);
        });

        /// <summary>Answers each line read from input (ending LF, handed on without it) with the bytes answer makes of it.</summary>
        public static void ServeLines(Stream input, Stream output, Func<byte[], byte[]> answer) {
            var line = new List<byte>();
            int b;
            while ((b = input.ReadByte()) >= 0) {
                if (b != '\n') { line.Add((byte)b); continue; }
                byte[] reply = answer(line.ToArray());
                line.Clear();
                output.Write(reply, 0, reply.Length);
                output.Flush();
            }
        }

        /// <summary>Runs serve on a background thread, which ends quietly when Stop or the other side closes the link.</summary>
        public static void Run(Action serve) => new Thread(() => { try { serve(); } catch (Exception) { } }) { IsBackground = true }.Start();
    }
}
