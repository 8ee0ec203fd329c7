// Stand-in for the phone's background transfers (WinRT Windows.Networking.BackgroundTransfer and
// Microsoft.Phone.BackgroundTransfer): each download is an HTTP GET done with System.Net.Http into its
// target file, on the thread pool. A transfer waits while the phone's network does not allow it
// (no network; a costed one when only unrestricted networks are allowed) and while it is paused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using Windows.Foundation;
using Windows.Storage;
using Net = System.Net.Http;

namespace Windows.Networking.BackgroundTransfer
{
    public enum BackgroundTransferCostPolicy
    {
        Default,
        UnrestrictedOnly,
        Always,
        UserInitiated
    }

    public enum BackgroundTransferStatus
    {
        Idle,
        Running,
        PausedByApplication,
        PausedCostedNetwork,
        PausedNoNetwork,
        Completed,
        Canceled,
        Error
    }

    public struct BackgroundDownloadProgress
    {
        public ulong BytesReceived;
        public ulong TotalBytesToReceive;
        public BackgroundTransferStatus Status;
    }

    internal static class Transfer
    {
        static readonly Net.HttpClient Client = new Net.HttpClient(new Net.HttpClientHandler { UseCookies = false });

        /// <summary>
        /// GETs the uri into the file; waitUntilAllowed returns once the transfer may go on, and
        /// report gets the bytes received and the total. A failed status throws.
        /// </summary>
        public static async Task Download(string method, Uri uri, IDictionary<string, string> headers, string path,
            Func<CancellationToken, Task> waitUntilAllowed, Action<ulong, ulong> report, CancellationToken ct)
        {
            await waitUntilAllowed(ct);
            var request = new Net.HttpRequestMessage(new Net.HttpMethod(method ?? "GET"), uri);
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            using (var response = await Client.SendAsync(request, Net.HttpCompletionOption.ResponseHeadersRead, ct))
            {
                response.EnsureSuccessStatusCode();
                var total = (ulong)(response.Content.Headers.ContentLength ?? 0);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var input = await response.Content.ReadAsStreamAsync(ct))
                using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[65536];
                    ulong received = 0;
                    report(0, total);
                    int n;
                    while ((n = await input.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, n, ct);
                        received += (ulong)n;
                        // When the server sends no length, the total grows with what has arrived.
                        // WinRT's BackgroundDownloadProgress instead reports 0 for an unknown
                        // size.
                        report(received, Math.Max(total, received));
                        await waitUntilAllowed(ct);
                    }
                }
            }
        }

        /// <summary>Polls until the condition holds, as the phone waits for its network.</summary>
        public static async Task WaitFor(Func<bool> allowed, CancellationToken ct)
        {
            while (!allowed())
                await Task.Delay(50, ct);
        }
    }

    public sealed class BackgroundDownloader
    {
        static readonly List<DownloadOperation> Operations = new List<DownloadOperation>();
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public BackgroundTransferCostPolicy CostPolicy { get; set; }
        public string Method { get; set; }
        public string Group { get; set; }

        public void SetRequestHeader(string headerName, string headerValue)
        {
            _headers[headerName] = headerValue;
        }

        public DownloadOperation CreateDownload(Uri uri, IStorageFile resultFile)
        {
            return new DownloadOperation(this, uri, resultFile, new Dictionary<string, string>(_headers));
        }

        internal static void Track(DownloadOperation operation, bool running)
        {
            lock (Operations)
            {
                if (running) Operations.Add(operation);
                else Operations.Remove(operation);
            }
        }

        public static IAsyncOperation<IReadOnlyList<DownloadOperation>> GetCurrentDownloadsAsync()
        {
            return GetCurrentDownloadsAsync(null);
        }

        /// <summary>The downloads not yet finished, of the group if one is given.</summary>
        public static IAsyncOperation<IReadOnlyList<DownloadOperation>> GetCurrentDownloadsAsync(string group)
        {
            return Op.Run(() =>
            {
                // Only downloads started in this process and not yet ended are listed. The
                // platform keeps downloads across app runs and returns those too.
                lock (Operations)
                    return (IReadOnlyList<DownloadOperation>)Operations.Where(o => group == null || o.Group == group).ToList();
            });
        }
    }

    public sealed class DownloadOperation
    {
        readonly Dictionary<string, string> _headers;
        readonly string _method;
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        volatile bool _paused;
        AsyncOperation<DownloadOperation, DownloadOperation> _operation;
        BackgroundDownloadProgress _progress;

        internal DownloadOperation(BackgroundDownloader downloader, Uri uri, IStorageFile resultFile, Dictionary<string, string> headers)
        {
            Guid = Guid.NewGuid();
            RequestedUri = uri;
            ResultFile = resultFile;
            CostPolicy = downloader.CostPolicy;
            Group = downloader.Group;
            _method = downloader.Method;
            _headers = headers;
        }

        public Guid Guid { get; private set; }
        public Uri RequestedUri { get; private set; }
        public IStorageFile ResultFile { get; private set; }
        public BackgroundTransferCostPolicy CostPolicy { get; set; }
        internal string Group { get; private set; }
        public BackgroundDownloadProgress Progress { get { return _progress; } }

        bool Allowed()
        {
            var network = DeviceNetworkInformation.Connected;
            if (!network.HasValue)
                _progress.Status = BackgroundTransferStatus.PausedNoNetwork;
            else if (CostPolicy == BackgroundTransferCostPolicy.UnrestrictedOnly && network.Value != NetworkInterfaceSubType.WiFi)
                _progress.Status = BackgroundTransferStatus.PausedCostedNetwork;
            else if (_paused)
                _progress.Status = BackgroundTransferStatus.PausedByApplication;
            else
            {
                _progress.Status = BackgroundTransferStatus.Running;
                return true;
            }
            return false;
        }

        public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> StartAsync()
        {
            BackgroundDownloader.Track(this, true);
            _operation = new AsyncOperation<DownloadOperation, DownloadOperation>(async (ct, report) =>
            {
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, _cts.Token))
                {
                    try
                    {
                        await Transfer.Download(_method, RequestedUri, _headers, ResultFile.Path, c => Transfer.WaitFor(Allowed, c), (received, total) =>
                        {
                            _progress.BytesReceived = received;
                            _progress.TotalBytesToReceive = total;
                            report(this);
                        }, linked.Token);
                        _progress.Status = BackgroundTransferStatus.Completed;
                        report(this);
                        return this;
                    }
                    catch (OperationCanceledException)
                    {
                        _progress.Status = BackgroundTransferStatus.Canceled;
                        throw;
                    }
                    catch (Exception)
                    {
                        _progress.Status = BackgroundTransferStatus.Error;
                        throw;
                    }
                    finally
                    {
                        BackgroundDownloader.Track(this, false);
                    }
                }
            });
            return _operation;
        }

        /// <summary>The running download; cancelling it cancels the download.</summary>
        public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> AttachAsync()
        {
            var operation = _operation ?? StartAsync();
            return new AsyncOperation<DownloadOperation, DownloadOperation>((ct, report) =>
            {
                ct.Register(_cts.Cancel);
                operation.Progress = (info, progress) => report(progress);
                return operation.AsTask();
            });
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Resume()
        {
            _paused = false;
        }
    }
}

namespace Microsoft.Phone.BackgroundTransfer
{
    using Windows.Networking.BackgroundTransfer;

    [Flags]
    public enum TransferPreferences
    {
        None = 0,
        AllowCellular = 1,
        AllowBattery = 2,
        AllowCellularAndBattery = 3
    }

    public enum TransferStatus
    {
        None,
        Transferring,
        Waiting,
        WaitingForWiFi,
        WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode,
        WaitingForNonVoiceBlockingNetwork,
        Paused,
        Completed,
        Unknown
    }

    public class BackgroundTransferEventArgs : EventArgs
    {
        internal BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    /// <summary>A download into the app's local folder: DownloadLocation is relative to it.</summary>
    public sealed class BackgroundTransferRequest
    {
        internal readonly CancellationTokenSource Cancellation = new CancellationTokenSource();

        public BackgroundTransferRequest(Uri requestUri, Uri downloadLocation)
        {
            RequestUri = requestUri;
            DownloadLocation = downloadLocation;
            RequestId = Guid.NewGuid().ToString();
            Headers = new Dictionary<string, string>();
            Method = "GET";
        }

        public Uri RequestUri { get; private set; }
        public Uri DownloadLocation { get; private set; }
        public string RequestId { get; private set; }
        public string Method { get; set; }
        public IDictionary<string, string> Headers { get; private set; }
        public TransferPreferences TransferPreferences { get; set; }
        public TransferStatus TransferStatus { get; internal set; }
        public Exception TransferError { get; internal set; }
        public long BytesReceived { get; internal set; }
        public long TotalBytesToReceive { get; internal set; }

        public event EventHandler<BackgroundTransferEventArgs> TransferProgressChanged;
        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;

        internal void RaiseProgress()
        {
            var handler = TransferProgressChanged;
            if (handler != null) handler(this, new BackgroundTransferEventArgs(this));
        }

        internal void SetStatus(TransferStatus status)
        {
            if (TransferStatus == status) return;
            TransferStatus = status;
            var handler = TransferStatusChanged;
            if (handler != null) handler(this, new BackgroundTransferEventArgs(this));
        }

        /// <summary>Without AllowCellular the transfer waits for Wi-Fi.</summary>
        internal bool Allowed()
        {
            var network = DeviceNetworkInformation.Connected;
            if (!network.HasValue)
                SetStatus(TransferStatus.Waiting);
            else if ((TransferPreferences & TransferPreferences.AllowCellular) == 0 && network.Value != NetworkInterfaceSubType.WiFi)
                SetStatus(TransferStatus.WaitingForWiFi);
            else
            {
                // AllowBattery is never checked, so a transfer without it goes ahead on battery,
                // where the phone would hold it in WaitingForExternalPower; this machine reports
                // external power anyway.
                SetStatus(TransferStatus.Transferring);
                return true;
            }
            return false;
        }
    }

    public static class BackgroundTransferService
    {
        static readonly List<BackgroundTransferRequest> List = new List<BackgroundTransferRequest>();

        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            // Requests live only for this process. On the phone, queued requests outlive the app
            // and are listed again when it restarts.
            get { lock (List) return List.ToList(); }
        }

        public static void Add(BackgroundTransferRequest request)
        {
            lock (List)
            {
                if (List.Any(r => r.DownloadLocation.OriginalString == request.DownloadLocation.OriginalString))
                    throw new InvalidOperationException("A request with the same download location is already queued");
                List.Add(request);
            }
            // Any relative DownloadLocation is taken here. The phone requires downloads to go
            // under /shared/transfers and caps how many requests an app may queue; neither is
            // checked by this stub.
            var path = Path.Combine(ApplicationData.Current.LocalFolder.Path, request.DownloadLocation.OriginalString.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
            Task.Run(async () =>
            {
                try
                {
                    await Transfer.Download(request.Method, request.RequestUri, request.Headers, path, ct => Transfer.WaitFor(request.Allowed, ct), (received, total) =>
                    {
                        request.BytesReceived = (long)received;
                        request.TotalBytesToReceive = (long)total;
                        request.RaiseProgress();
                    }, request.Cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    request.TransferError = e;
                }
                request.SetStatus(TransferStatus.Completed);
            });
        }

        /// <summary>Stops the request if it still runs; a request not queued throws, as on the phone.</summary>
        public static void Remove(BackgroundTransferRequest request)
        {
            lock (List)
            {
                if (!List.Remove(request))
                    throw new InvalidOperationException("The request is not queued");
            }
            if (request.TransferStatus != TransferStatus.Completed)
                request.Cancellation.Cancel();
        }
    }
}
