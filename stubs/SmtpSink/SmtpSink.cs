// Stand-in for an SMTP server (outside software, not the project's code): accepts mail on 127.0.0.1 and writes each
// message (envelope lines + data) to <folder>/<time>-<n>.eml. Usage: mono SmtpSink.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    public static class Sink
    {
        static int count;

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("SMTP sink on 127.0.0.1:" + args[0] + ", mail to " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => { try { while (true) { var c = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Session(c, folder)); } } catch (Exception) { } }) { IsBackground = true }.Start();
            return listener;
        }

        static void Session(TcpClient client, string folder)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\r\n" };
                var envelope = new StringBuilder();
                writer.WriteLine("220 127.0.0.1 SMTP sink ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string cmd = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    // Only 8BITMIME is advertised. There is no STARTTLS or AUTH, and both would
                    // get 502, so a client that insists on either cannot send here.
                    if (cmd == "EHLO") writer.WriteLine("250-127.0.0.1\r\n250 8BITMIME");
                    else if (cmd == "HELO" || cmd == "NOOP") writer.WriteLine("250 OK");
                    else if (cmd == "RSET") { envelope.Clear(); writer.WriteLine("250 OK"); }
                    else if (cmd == "MAIL" || cmd == "RCPT") { envelope.Append("X-Envelope-").Append(cmd == "MAIL" ? "From: " : "To: ").Append(line.Substring(line.IndexOf(':') + 1).Trim()).Append("\r\n"); writer.WriteLine("250 OK"); }
                    else if (cmd == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder(envelope.ToString());
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        string name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref count) + ".eml";
                        File.WriteAllText(Path.Combine(folder, name), data.ToString());
                        envelope.Clear();
                        writer.WriteLine("250 OK queued as " + name);
                    }
                    else if (cmd == "QUIT") { writer.WriteLine("221 Bye"); break; }
                    else writer.WriteLine("502 Command not implemented");
                }
            }
        }
    }
}
