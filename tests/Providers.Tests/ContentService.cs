/*
 * Runs a Python http.server child process on a free loopback port, serving a catalog.json written
 * into a fresh folder. The catalog has six entries: two folders, three templates and one hidden
 * photo. The constructor writes the catalog, starts the server, then polls until the catalog
 * downloads, so a finished constructor means the service answers. NewProvider registers a provider
 * on the shared SearchProviders instance and waits for its category cache. NewDispatcherThread
 * gives tests a running dispatcher, and Dispose kills the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows.Threading;

namespace Providers.Tests
{
    /// <summary>
    /// The content-service stand-in on a free loopback port, serving a catalog the tests write.
    /// </summary>
    public sealed class ContentService : IDisposable
    {
        /// <summary>
        /// Template ids used both in the catalog and as the names of local files that OnlineTests
        /// writes, so one id can appear on the local and the online side.
        /// </summary>
        public const string Birthday = "5f0c2b8e-1d3a-4e6f-9a7b-2c4d6e8f0a1b";
        public const string Wedding = "8a1d3c5e-7f9b-4d2a-8c6e-0b2d4f6a8c0e";
        private readonly Process m_server;

        public ContentService()
        {
            string folder = TestContent.NewFolder();
            List<CatalogEntry> catalog = new List<CatalogEntry>
            {
                new CatalogEntry { Id = "templates", IsFolder = true, Title = "Templates", Uri = "templates/" },
                new CatalogEntry { Id = "cards", Parent = "templates", IsFolder = true, Title = "Cards", Uri = "templates/cards/" },
                Template(Birthday, "cards", "Birthday Card", "Cards", "Retail"),
                Template(Wedding, "cards", "Wedding Card", "Cards", "Events"),
                Template("c3e5a7b9-2d4f-4a6c-8e0b-1d3f5a7c9e2b", "templates", "Sale Flyer", "Flyers", "Retail"),
                new CatalogEntry { Id = "beach", Title = "Beach", AssetType = "Photo", Uri = "files/beach.jpg", Hidden = true },
            };
            // The catalog must be on disk before the server starts, because Reachable polls for
            // exactly this file.
            using (FileStream stream = File.Create(Path.Combine(folder, "catalog.json")))
                new DataContractJsonSerializer(typeof(List<CatalogEntry>)).WriteObject(stream, catalog);

            // The Url ends in a slash so paths such as "catalog.json" or "files/<id>.cdt" can
            // simply be appended.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            m_server = Process.Start(new ProcessStartInfo("python3",
                "-m http.server " + new Uri(Url).Port + " --bind 127.0.0.1 --directory " + folder)
                { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is redirected, so it is read asynchronously to keep the pipe drained
            // while http.server logs each request there.
            m_server.BeginErrorReadLine();
            // Polls until catalog.json downloads; before that the connection is refused and
            // Reachable returns false.
            TestContent.WaitFor(() => Reachable());
        }

        public string Url { get; private set; }

        private static CatalogEntry Template(string id, string parent, string title, string type, string industry)
        {
            // File and large-image names are built from the id, e.g. Birthday gives "files/" +
            // Birthday + ".cdt", the same URL OnlineTests rebuilds for online results.
            return new CatalogEntry
            {
                Id = id, Parent = parent, Title = title, AssetType = "Template", Uri = "files/" + id + ".cdt",
                LargeImage = "large/" + id + ".png", MetaData = TestContent.Template(type, industry)
            };
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; it is read back and the listener stopped,
            // leaving the port unbound for the caller, which either starts a server on it or uses
            // it as an address nothing listens on.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private bool Reachable()
        {
            // Only WebException counts as "not yet up"; any other exception propagates out of the
            // poll.
            try
            {
                new WebClient().DownloadString(Url + "catalog.json");
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// A registered provider over this service, once it is available.
        /// </summary>
        public CyrofenContentSearchProvider NewProvider()
        {
            CyrofenContentSearchProvider provider = new CyrofenContentSearchProvider(Url);
            SearchProviders.Instance.CyrofenContentSearchProvider = provider;
            // Waits until the new provider has finished filling its category cache, so callers can
            // search at once.
            TestContent.WaitFor(() => provider.CategoryCacheProgress == 100);
            return provider;
        }

        /// <summary>
        /// A dispatcher running on a thread of its own, as a UI thread's would.
        /// </summary>
        public static Dispatcher NewDispatcherThread()
        {
            Dispatcher dispatcher = null;
            // The dispatcher is captured on the new thread, and Dispatcher.Run then blocks there
            // processing that thread's queue; the caller waits at 153 until the capture is
            // visible.
            Thread thread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; Dispatcher.Run(); });
            // A background thread, so the endless Dispatcher.Run does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.Start();
            TestContent.WaitFor(() => dispatcher != null);
            return dispatcher;
        }

        public void Dispose()
        {
            // Ends the python3 server started by the constructor.
            m_server.Kill();
        }
    }
}
