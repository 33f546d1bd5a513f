/*
 * Runs HTTP downloads through WebClient, holding one client per caller-supplied URL in a shared
 * concurrent map, so a new request for a URL first cancels and drops the earlier one. Each
 * download method takes the same path: cancel any registered client, build a fresh one with an
 * optional proxy, register it, start the request against the address Redirect produces, then
 * remove the entry from a completion handler. CancelDownload and StopAll work on that same map.
 * GetFileSize sums sizes by starting each download and cancelling it at the first progress report.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using LorneDex.WS800.Model.Update;

namespace LorneDex.WS800.Repository.Download
{
    public class DownloadManager
    {
        /// <summary>
        /// The single shared instance; the constructor is private, so every caller works on the
        /// same client map.
        /// </summary>
        public static DownloadManager Instance { get; }= new DownloadManager();
        /// <summary>
        /// Keyed by the address as the caller passed it, before Redirect, so a cancel made with
        /// that same string finds the client.
        /// </summary>
        private readonly ConcurrentDictionary<String, WebClient> _downloadAgents;
        
        private DownloadManager()
        {
            _downloadAgents = new ConcurrentDictionary<string, WebClient>();
        }

        /// <summary>
        /// Null: every address is fetched as the caller names it. Otherwise (e.g.
        /// "http://127.0.0.1:8000/") it replaces the scheme, host and port of each address, and the
        /// path is kept. Downloads stay registered under the caller's address.
        /// </summary>
        public static string BaseAddress { get; set; }

        private static string Redirect(string url)
        {
            return BaseAddress == null ? url : new Uri(new Uri(BaseAddress), new Uri(url).PathAndQuery).ToString();
        }

        [HandleProcessCorruptedStateExceptions]
        public async Task<string> DownloadString(string url, string proxyHost=null, int proxyPort = 0)
        {
            // A second request for the same URL cancels the one still registered, so only the
            // newest request keeps the map entry.
            if(_downloadAgents.TryRemove(url, out var client))
            {
                client.CancelAsync();
            }

            client = new WebClient();
            // proxyPort is used only when proxyHost is non-null.
            if(proxyHost != null)
            {
                client.Proxy = new WebProxy(proxyHost, proxyPort);
            }

            _downloadAgents.TryAdd(url, client);

            client.DownloadStringCompleted += (s, e) =>
            {
                // DownloadStringTaskAsync raises DownloadStringCompleted, so this handler drops
                // the map entry once the string request ends, whether it succeeded, failed or was
                // cancelled.
                _downloadAgents.TryRemove(url, out client);
            };

            client.DownloadData(Redirect(url));


            // Errors from the request, including cancellation by a later call for the same URL,
            // reach the awaiting caller as exceptions.
            return await client.DownloadStringTaskAsync(Redirect(url));
        }

        public async Task<string> DownloadString(string url, ProxyConfig proxy=null)
        {
            if(_downloadAgents.TryRemove(url, out var client))
            {
                client.CancelAsync();
            }

            client = new WebClient();
            // Proxy settings apply only when a config is given and Enabled is true. An empty Host
            // leaves the client's existing proxy in place.
            if(proxy!=null && proxy.Enabled)
            {
                
                if(!string.IsNullOrEmpty(proxy.Host))
                    client.Proxy = new WebProxy(proxy.Host, proxy.Port);
                // Credentials are set only when both a username and a password are present. They
                // go on whichever proxy the client holds at this point.
                if(!string.IsNullOrEmpty(proxy.Username) && !string.IsNullOrEmpty(proxy.Password))
                    client.Proxy.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
            }
            _downloadAgents.TryAdd(url, client);

            client.DownloadStringCompleted += (s, e) =>
            {
                _downloadAgents.TryRemove(url, out client);
            };
            return await client.DownloadStringTaskAsync(Redirect(url));
        }

        public async Task<string> DownloadFile(string url, string fileName, string proxyHost = null, int proxyPort = 0)
        {
            if (_downloadAgents.TryRemove(url, out var client))
            {
                client.CancelAsync();
            }

            client = new WebClient();
            if (proxyHost != null)
            {
                client.Proxy = new WebProxy(proxyHost, proxyPort);
            }

            // TryAdd fails only if another call registered the same URL after the TryRemove above;
            // in that case nothing is downloaded and null is returned.
            if (_downloadAgents.TryAdd(url, client))
            {

                client.DownloadStringCompleted += (s, e) =>
                {
                    _downloadAgents.TryRemove(url, out client);
                };
                // The whole body is buffered in memory before it is written.
                var bytes = await client.DownloadDataTaskAsync(Redirect(url));
                // WriteAllBytes creates or overwrites fileName; the path returned is the one the
                // caller passed in.
                File.WriteAllBytes(fileName, bytes);
                return fileName;

            }

            return null;
        }

        public async Task<string> DownloadFile(string url, string fileName, ProxyConfig proxy = null)
        {
            if (_downloadAgents.TryRemove(url, out var client))
            {
                client.CancelAsync();
            }

            client = new WebClient();
            if (proxy != null && proxy.Enabled)
            {
                if (!string.IsNullOrEmpty(proxy.Host))
                    client.Proxy = new WebProxy(proxy.Host, proxy.Port);
                if (!string.IsNullOrEmpty(proxy.Username) && !string.IsNullOrEmpty(proxy.Password))
                    client.Proxy.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
            }

            if (_downloadAgents.TryAdd(url, client))
            {

                client.DownloadStringCompleted += (s, e) =>
                 {
                     _downloadAgents.TryRemove(url, out client);
                 };
                var bytes = await client.DownloadDataTaskAsync(Redirect(url));
                File.WriteAllBytes(fileName, bytes);
                return fileName;

            }

            return null;
        }

        public async Task<string> DownloadFile(string url, string fileName, Action<object, DownloadProgressChangedEventArgs> progressCallback,
            Action<object, DownloadDataCompletedEventArgs> completedCallback, ProxyConfig proxy = null)
        {
            if (_downloadAgents.TryRemove(url, out var client))
            {
                client.CancelAsync();
            }

            client = new WebClient();
            if (proxy != null && proxy.Enabled)
            {
                if (!string.IsNullOrEmpty(proxy.Host))
                    client.Proxy = new WebProxy(proxy.Host, proxy.Port);
                if (!string.IsNullOrEmpty(proxy.Username) && !string.IsNullOrEmpty(proxy.Password))
                    client.Proxy.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
            }

            if (_downloadAgents.TryAdd(url, client))
            {
                // Both callbacks must be non-null, since their Invoke methods are bound here. They
                // are subscribed to this client only, so they fire for this download alone.
                client.DownloadProgressChanged += progressCallback.Invoke;
                client.DownloadDataCompleted += completedCallback.Invoke;
                // Subscribed after completedCallback, so the caller's handler runs before the map
                // entry is removed.
                client.DownloadDataCompleted += (s, e) =>
                {
                    _downloadAgents.TryRemove(url, out client);
                };
                var bytes = await client.DownloadDataTaskAsync(Redirect(url));
                File.WriteAllBytes(fileName, bytes);
                return fileName;

            }

            return null;

        }


        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            
        }

        public void CancelDownload(string url)
        {
            // TryRemove runs first, so the entry is dropped even when the client is idle; only a
            // busy client is told to cancel.
            if(_downloadAgents.TryRemove(url, out var client) &&
                client != null &&
                (client.IsBusy))
            {
                client.CancelAsync();
            }
        }

        public void StopAll()
        {
            // ConcurrentDictionary.Keys returns a snapshot, so CancelDownload can remove entries
            // while this loop runs.
            foreach(var url in _downloadAgents.Keys)
            {
                CancelDownload(url);
            }
        }

        /// <summary>
        /// Takes each file's size from TotalBytesToReceive in the first progress report, then
        /// cancels that download. For example, first reports of 1000 and 2500 bytes give 3500. A
        /// file whose request fails before any report adds nothing. The files are probed one after
        /// another.
        /// </summary>
        public async Task<long> GetFileSize(System.Collections.Generic.List<LorneDex.WS800.Model.Update.FileInfo> urls)
        {
            WebClient client = null;
            long fileSize = 0;
            foreach (var url in urls)
            {
                bool got = false;
                try
                {
                    client = new WebClient();
                    client.DownloadProgressChanged += (s,e)=>
                    {
                        if (!got)
                        {
                            fileSize += e.TotalBytesToReceive;
                            // Cancelling makes the awaited call below throw, and the catch then
                            // moves on to the next file.
                            client.CancelAsync();
                            got = true;
                            return;
                        }
                    };
                    await client.DownloadDataTaskAsync(Redirect(url.URL));
                }
                catch (Exception)
                {
                    continue;
                }
                finally
                {
                    try
                    {
                        // Cancels again in case the request ended some other way; any error from
                        // this is ignored.
                        client.CancelAsync();
                    }
                    catch (Exception){ }
                }
            }
            return fileSize;
        }
    }
}
