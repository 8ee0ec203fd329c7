// Stand-in for WinRT Windows.Web.Http (HttpClient, requests, responses, contents, headers, filters):
// the requests are sent with System.Net.Http.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Web.Http.Filters;
using Windows.Web.Http.Headers;
using Net = System.Net.Http;

namespace Windows.Web.Http
{
    /// <summary>
    /// Names fewer codes than the WinRT enum, which lists the standard statuses such as 301 and
    /// 403. A status cast to this enum that is not listed here, 403 for example, stays an unnamed
    /// value.
    /// </summary>
    public enum HttpStatusCode
    {
        None = 0,
        Ok = 200,
        Created = 201,
        Accepted = 202,
        NoContent = 204,
        PartialContent = 206,
        MultiStatus = 207,
        Found = 302,
        NotModified = 304,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        Conflict = 409,
        PreconditionFailed = 412,
        InternalServerError = 500,
        ServiceUnavailable = 503,
        InsufficientStorage = 507
    }

    public struct HttpProgress
    {
        public ulong BytesSent;
        public ulong BytesReceived;
    }

    public sealed class HttpMethod
    {
        public HttpMethod(string method)
        {
            Method = method;
        }

        public string Method { get; private set; }
        public static HttpMethod Get { get { return new HttpMethod("GET"); } }
        public static HttpMethod Put { get { return new HttpMethod("PUT"); } }
        public static HttpMethod Post { get { return new HttpMethod("POST"); } }
    }

    public sealed class HttpRequestMessage : IDisposable
    {
        public HttpRequestMessage()
        {
        }

        public HttpRequestMessage(HttpMethod method, Uri uri)
        {
            Method = method;
            RequestUri = uri;
        }

        public HttpMethod Method { get; set; }
        public Uri RequestUri { get; set; }
        public IHttpContent Content { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class HttpResponseMessage : IDisposable
    {
        readonly Net.HttpResponseMessage _response;

        internal HttpResponseMessage(Net.HttpResponseMessage response)
        {
            _response = response;
            Headers = new HttpResponseHeaderCollection(response);
            Content = new HttpResponseContent(response.Content);
        }

        public HttpStatusCode StatusCode { get { return (HttpStatusCode)(int)_response.StatusCode; } }
        public bool IsSuccessStatusCode { get { return _response.IsSuccessStatusCode; } }
        public HttpResponseHeaderCollection Headers { get; private set; }
        public IHttpContent Content { get; private set; }

        public void Dispose()
        {
            _response.Dispose();
        }
    }

    public interface IHttpContent : IDisposable
    {
        HttpContentHeaderCollection Headers { get; }
        IAsyncOperationWithProgress<string, ulong> ReadAsStringAsync();
        IAsyncOperationWithProgress<IBuffer, ulong> ReadAsBufferAsync();
    }

    /// <summary>Content to send: its body is made when the request goes out.</summary>
    public abstract class HttpContent : IHttpContent
    {
        protected HttpContent()
        {
            Headers = new HttpContentHeaderCollection();
        }

        public HttpContentHeaderCollection Headers { get; private set; }

        internal abstract Stream Body();

        public IAsyncOperationWithProgress<string, ulong> ReadAsStringAsync()
        {
            return new AsyncOperation<string, ulong>((ct, report) => new StreamReader(Body()).ReadToEndAsync());
        }

        public IAsyncOperationWithProgress<IBuffer, ulong> ReadAsBufferAsync()
        {
            return new AsyncOperation<IBuffer, ulong>(async (ct, report) =>
            {
                var copy = new MemoryStream();
                await Body().CopyToAsync(copy);
                return new Windows.Storage.Streams.Buffer(copy.ToArray());
            });
        }

        public void Dispose()
        {
        }
    }

    public sealed class HttpStringContent : HttpContent
    {
        readonly string _content;

        public HttpStringContent(string content)
        {
            _content = content;
            Headers.ContentType = "text/plain; charset=UTF-8";
        }

        internal override Stream Body()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(_content));
        }
    }

    public sealed class HttpStreamContent : HttpContent
    {
        readonly IInputStream _content;

        public HttpStreamContent(IInputStream content)
        {
            _content = content;
        }

        internal override Stream Body()
        {
            return ((InputStream)_content).Stream;
        }
    }

    /// <summary>Parts of a multipart body; without parts the body is empty.</summary>
    public sealed class HttpMultipartContent : HttpContent
    {
        /// <summary>
        /// The body is always empty, and this class has no Add for parts. WinRT's multipart content
        /// instead takes parts and writes each one out with boundaries.
        /// </summary>
        internal override Stream Body()
        {
            return new MemoryStream();
        }
    }

    internal sealed class HttpResponseContent : IHttpContent
    {
        readonly Net.HttpContent _content;

        internal HttpResponseContent(Net.HttpContent content)
        {
            _content = content;
            // These headers start empty and are never filled from the response, so a Content-Type
            // or Content-Length sent by the server is not visible here. WinRT's response content
            // exposes those headers.
            Headers = new HttpContentHeaderCollection();
        }

        public HttpContentHeaderCollection Headers { get; private set; }

        public IAsyncOperationWithProgress<string, ulong> ReadAsStringAsync()
        {
            return new AsyncOperation<string, ulong>((ct, report) => _content.ReadAsStringAsync(ct));
        }

        public IAsyncOperationWithProgress<IBuffer, ulong> ReadAsBufferAsync()
        {
            return new AsyncOperation<IBuffer, ulong>(async (ct, report) => new Windows.Storage.Streams.Buffer(await _content.ReadAsByteArrayAsync(ct)));
        }

        public void Dispose()
        {
            _content.Dispose();
        }
    }

    public sealed class HttpClient : IDisposable
    {
        readonly Net.HttpClient _client;

        public HttpClient()
            : this(new HttpBaseProtocolFilter())
        {
        }

        public HttpClient(HttpBaseProtocolFilter filter)
        {
            // The filter is used only for AllowAutoRedirect, and cookies are neither stored nor
            // sent. WinRT's base protocol filter keeps and sends cookies by default.
            _client = new Net.HttpClient(new Net.HttpClientHandler { AllowAutoRedirect = filter.AllowAutoRedirect, UseCookies = false });
            DefaultRequestHeaders = new HttpRequestHeaderCollection();
        }

        public HttpRequestHeaderCollection DefaultRequestHeaders { get; private set; }

        public IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> GetAsync(Uri uri)
        {
            return SendRequestAsync(new HttpRequestMessage(HttpMethod.Get, uri));
        }

        public IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> PutAsync(Uri uri, IHttpContent content)
        {
            return SendRequestAsync(new HttpRequestMessage(HttpMethod.Put, uri) { Content = content });
        }

        public IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> PostAsync(Uri uri, IHttpContent content)
        {
            return SendRequestAsync(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content });
        }

        public IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> SendRequestAsync(HttpRequestMessage request)
        {
            return new AsyncOperation<HttpResponseMessage, HttpProgress>(async (ct, report) =>
            {
                var message = new Net.HttpRequestMessage(new Net.HttpMethod((request.Method ?? HttpMethod.Get).Method), request.RequestUri);
                DefaultRequestHeaders.Apply(message.Headers);
                var content = request.Content as HttpContent;
                if (content != null)
                {
                    // Only BytesSent is reported, so BytesReceived stays 0. Request content that
                    // is not an HttpContent, such as a received response body, is not sent at all,
                    // whereas WinRT sends any IHttpContent.
                    var body = new ProgressStream(content.Body(), sent => report(new HttpProgress { BytesSent = sent }));
                    message.Content = new Net.StreamContent(body);
                    content.Headers.Apply(message.Content.Headers);
                }
                return new HttpResponseMessage(await _client.SendAsync(message, ct));
            });
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>Reports the bytes read from the body as they go out.</summary>
        sealed class ProgressStream : Stream
        {
            readonly Stream _inner;
            readonly Action<ulong> _report;
            ulong _sent;

            public ProgressStream(Stream inner, Action<ulong> report)
            {
                _inner = inner;
                _report = report;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var n = _inner.Read(buffer, offset, count);
                if (n > 0)
                {
                    _sent += (ulong)n;
                    _report(_sent);
                }
                return n;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { return (long)_sent; } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            protected override void Dispose(bool disposing) { if (disposing) _inner.Dispose(); }
        }
    }
}

namespace Windows.Web.Http.Filters
{
    public sealed class HttpBaseProtocolFilter
    {
        public HttpBaseProtocolFilter()
        {
            AllowAutoRedirect = true;
        }

        public bool AllowAutoRedirect { get; set; }
    }
}

namespace Windows.Web.Http.Headers
{
    public sealed class HttpCredentialsHeaderValue
    {
        public HttpCredentialsHeaderValue(string scheme, string token)
        {
            Scheme = scheme;
            Token = token;
        }

        public string Scheme { get; private set; }
        public string Token { get; private set; }
    }

    public sealed class HttpContentRangeHeaderValue
    {
        public HttpContentRangeHeaderValue(ulong from, ulong to, ulong length)
        {
            FirstBytePosition = from;
            LastBytePosition = to;
            Length = length;
        }

        public ulong? FirstBytePosition { get; private set; }
        public ulong? LastBytePosition { get; private set; }
        public ulong? Length { get; private set; }
    }

    /// <summary>Header values by name; the named ones are written as their standard headers.</summary>
    public class HttpHeaderCollection
    {
        protected readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string name]
        {
            get { string v; return Values.TryGetValue(name, out v) ? v : null; }
            set { Values[name] = value; }
        }

        public void Add(string name, string value)
        {
            Values[name] = value;
        }

        internal void Apply(HttpHeaders headers)
        {
            foreach (var header in Values)
                headers.TryAddWithoutValidation(header.Key, header.Value);
        }
    }

    public sealed class HttpRequestHeaderCollection : HttpHeaderCollection
    {
        public HttpCredentialsHeaderValue Authorization
        {
            // Always returns null, unlike WinRT, where the getter gives back the credentials that
            // were set.
            get { return null; }
            set { this["Authorization"] = value.Scheme + " " + value.Token; }
        }

        public DateTimeOffset? IfModifiedSince
        {
            // Always returns null, unlike WinRT, where the getter gives back the date that was
            // set.
            get { return null; }
            set { this["If-Modified-Since"] = value.Value.ToUniversalTime().ToString("r"); }
        }
    }

    public sealed class HttpContentHeaderCollection : HttpHeaderCollection
    {
        public ulong? ContentLength { get; set; }
        public HttpContentRangeHeaderValue ContentRange { get; set; }
        internal string ContentType { get; set; }

        internal new void Apply(HttpContentHeaders headers)
        {
            base.Apply(headers);
            if (ContentType != null) headers.TryAddWithoutValidation("Content-Type", ContentType);
            if (ContentLength.HasValue) headers.ContentLength = (long)ContentLength.Value;
            if (ContentRange != null)
                headers.ContentRange = new ContentRangeHeaderValue((long)ContentRange.FirstBytePosition.Value, (long)ContentRange.LastBytePosition.Value, (long)ContentRange.Length.Value);
        }
    }

    public sealed class HttpResponseHeaderCollection
    {
        readonly System.Net.Http.HttpResponseMessage _response;

        internal HttpResponseHeaderCollection(System.Net.Http.HttpResponseMessage response)
        {
            _response = response;
        }

        public Uri Location { get { return _response.Headers.Location; } }

        public string this[string name]
        {
            get
            {
                IEnumerable<string> values;
                if (_response.Headers.TryGetValues(name, out values) || _response.Content.Headers.TryGetValues(name, out values))
                    return string.Join(",", values);
                throw new KeyNotFoundException(name);
            }
        }
    }
}
