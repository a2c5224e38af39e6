// Replacement for the AltoHttp package, which no registry here serves: a small HTTP file
// downloader with only the members that LorsaRix.Update calls. It downloads through the framework's
// HttpWebRequest (and so through the default proxy) on a background thread. A download that loses
// its connection pauses and can be resumed; one that the server refuses ends in an error.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace AltoHttp
{
    public enum Status
    {
        Downloading,
        Paused,
        Completed,
        Cancelled,
        ErrorOccured
    }

    public class HttpDownloader
    {
        private readonly string url;
        private readonly string filePath;

        public HttpDownloader(string url, string filePath)
        {
            this.url = url;
            this.filePath = filePath;
        }

        public Status State { get; private set; }

        public long TotalBytesReceived { get; private set; }

        public void Start()
        {
            new Thread(Download) { IsBackground = true }.Start();
        }

        public void Resume()
        {
            if (State == Status.Paused)
            {
                State = default(Status);
                Start();
            }
        }

        private void Download()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                if (TotalBytesReceived > 0)
                {
                    request.AddRange(TotalBytesReceived);
                }
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = new FileStream(filePath, TotalBytesReceived > 0 ? FileMode.Append : FileMode.Create))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, read);
                        TotalBytesReceived += read;
                    }
                }
                State = Status.Completed;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // The server refused the file (an HTTP error status): resuming can't help.
                State = Status.ErrorOccured;
            }
            catch (Exception)
            {
                State = Status.Paused;
            }
        }
    }
}
