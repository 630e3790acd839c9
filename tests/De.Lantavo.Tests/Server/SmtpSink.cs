using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// A local SMTP sink on 127.0.0.1: takes every message sent to it and keeps its raw text.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public SmtpSink()
        {
            _listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public BlockingCollection<string> Messages { get; } = new BlockingCollection<string>();

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SMTP sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            message.AppendLine(line);
                        }

                        this.Messages.Add(message.ToString());
                        writer.WriteLine("250 queued");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }
    }
}
