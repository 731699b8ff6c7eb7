// Stand-in for the Lync Server SDK (ServerAgent.dll, Microsoft.Rtc.Sip) and the Front End server,
// which can't be had here. Only the members that the service calls.
namespace Microsoft.Rtc.Sip
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Connects an application to the Front End. The stand-in Front End is in-process: it listens
    /// on 127.0.0.1:5060 (TCP) for SIP requests as text, and queues those whose method passes the
    /// manifest's request filter.
    /// </summary>
    public class ServerAgent : IDisposable
    {
        private readonly object _handler;
        private readonly ApplicationManifest _manifest;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 5060);
        private readonly ConcurrentQueue<Request> _requests = new ConcurrentQueue<Request>();

        // Signalled once per queued request, so none is lost when two arrive together.
        private readonly Semaphore _semaphore = new Semaphore(0, int.MaxValue);

        public ServerAgent(object handler, ApplicationManifest manifest)
        {
            this._handler = handler;
            this._manifest = manifest ?? throw new ArgumentNullException(nameof(manifest));

            try
            {
                this._listener.Start();
            }
            catch (SocketException exception)
            {
                throw new ServerNotFoundException("The Front End stand-in can't listen on " + this._listener.LocalEndpoint, exception);
            }

            StartBackground(this.Accept);
        }

        /// <summary>
        /// Gets the handle that is signalled once for each request waiting for ProcessEvent.
        /// </summary>
        public WaitHandle WaitHandle => this._semaphore;

        /// <summary>
        /// The stand-in Front End runs in this process, so it is always available.
        /// </summary>
        public static void WaitForServerAvailable(int maxRetry)
        {
        }

        /// <summary>
        /// Takes one queued request and calls the method that the manifest dispatches to.
        /// </summary>
        public void ProcessEvent(object state)
        {
            Request request;
            if (this._requests.TryDequeue(out request))
            {
                this._handler.GetType().GetMethod(this._manifest.DispatchMethod)
                    .Invoke(this._handler, new object[] { this, new RequestReceivedEventArgs(request) });
            }
        }

        public void Dispose()
        {
            this._listener.Stop();
        }

        private static void StartBackground(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    return bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
                bytes.Add((byte)b);
            }

            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = this._listener.AcceptTcpClient();
                    StartBackground(() => this.Read(client));
                }
            }
            catch (Exception)
            {
                // Dispose stopped the listener.
            }
        }

        private void Read(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = new BufferedStream(client.GetStream()))
                {
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        // Blank lines between requests are keep-alives.
                        if (line.Length == 0)
                            continue;

                        var method = line.Split(' ')[0].ToUpperInvariant();
                        var headers = new List<Header>();
                        while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                        {
                            var colon = line.IndexOf(':');
                            if (colon > 0)
                                headers.Add(new Header(line.Substring(0, colon), line.Substring(colon + 1)));
                        }

                        // The body is read to reach the next request; the service reads headers only.
                        var contentLength = headers.FirstOrDefault(x => x.Type == "content-length");
                        var body = new byte[contentLength == null ? 0 : int.Parse(contentLength.Value)];
                        for (int read = 0, n = 1; read < body.Length && n > 0; read += n)
                            n = stream.Read(body, read, body.Length - read);

                        if (this._manifest.MethodNames.Contains(method))
                        {
                            this._requests.Enqueue(new Request(headers));
                            this._semaphore.Release();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A broken connection or request ends this connection only.
            }
        }
    }
}
