// Stand-in base for the servers the app talks to: an HTTP server on 127.0.0.1 that hands each request
// to its subclass.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Servers
{
    public abstract class LoopbackServer : IDisposable
    {
        HttpListener _listener;

        /// <summary>"http://127.0.0.1:port", without a trailing slash.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Listens on the given port, or on a free one for 0.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var _ = Task.Run(() =>
                {
                    try { Handle(context); }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        try { context.Response.StatusCode = 500; } catch (Exception) { }
                    }
                    try { context.Response.Close(); } catch (Exception) { }
                });
            }
        }

        protected abstract void Handle(HttpListenerContext context);

        protected static void Reply(HttpListenerContext context, int status, string body = null, string contentType = "text/xml; charset=utf-8")
        {
            context.Response.StatusCode = status;
            if (body == null) return;
            var bytes = System.Text.Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            if (_listener != null) _listener.Close();
        }
    }
}
