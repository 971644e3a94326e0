// Stand-in for the NuGet package Titanium.Web.Proxy, which is not served here.
// It keeps the proxy's API (server, endpoints, session events) but intercepts no traffic:
// Start/Stop only record the state, so BeforeRequest/BeforeResponse are never raised.
using System.Net;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Models;

namespace Titanium.Web.Proxy
{
    public class ProxyServer
    {
        private readonly List<ProxyEndPoint> _endPoints = new();

        public ProxyServer(bool userTrustRootCertificate = true, bool machineTrustRootCertificate = false, bool trustRootCertificateAsAdmin = false)
        {
        }

#pragma warning disable CS0067 // only a proxy that intercepts traffic would raise these
        public event AsyncEventHandler<SessionEventArgs>? BeforeRequest;

        public event AsyncEventHandler<SessionEventArgs>? BeforeResponse;
#pragma warning restore CS0067

        public void AddEndPoint(ProxyEndPoint endPoint) => _endPoints.Add(endPoint);

        public void Start(bool changeSystemProxySettings = true)
        {
            if (_endPoints.Count == 0)
                throw new InvalidOperationException("No proxy endpoint has been added.");
        }

        public void Stop()
        {
        }
    }
}

namespace Titanium.Web.Proxy.Models
{
    public abstract class ProxyEndPoint
    {
        protected ProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl)
        {
        }
    }

    public class ExplicitProxyEndPoint : ProxyEndPoint
    {
        public ExplicitProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl = true) : base(ipAddress, port, decryptSsl) { }
    }

    public class TransparentProxyEndPoint : ProxyEndPoint
    {
        public TransparentProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl = true) : base(ipAddress, port, decryptSsl) { }

        public string GenericCertificateName { get; set; } = "localhost";
    }

    public class HttpHeader
    {
        public HttpHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}

namespace Titanium.Web.Proxy.Http
{
    using Titanium.Web.Proxy.Models;

    public class Request
    {
        public string Method { get; internal set; } = "GET";

        public Uri RequestUri { get; internal set; } = new Uri("http://localhost/");

        public string Url => RequestUri.OriginalString;

        public string Host => RequestUri.IsDefaultPort ? RequestUri.Host : RequestUri.Host + ":" + RequestUri.Port;

        public string? ContentType => Headers.FirstOrDefault(h => h.Name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))?.Value;

        public List<HttpHeader> Headers { get; } = new();

        public bool HasBody { get; internal set; }
    }

    public class HttpWebClient
    {
        public Request Request { get; } = new();
    }
}

namespace Titanium.Web.Proxy.EventArguments
{
    using Titanium.Web.Proxy.Http;

    public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e);

    /// <summary>One intercepted request/response pair. Bodies are held as text.</summary>
    public class SessionEventArgs : EventArgs
    {
        public HttpWebClient HttpClient { get; } = new();

        public IPEndPoint ClientEndPoint { get; internal set; } = new IPEndPoint(IPAddress.Loopback, 0);

        public object? UserData { get; set; }

        internal string RequestBody { get; set; } = string.Empty;

        internal string ResponseBody { get; set; } = string.Empty;

        public Task<string> GetRequestBodyAsString() => Task.FromResult(RequestBody);

        public Task<string> GetResponseBodyAsString() => Task.FromResult(ResponseBody);
    }
}
