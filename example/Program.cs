/*
 * Registers a FileSystemProvider over the installed content folder and a
 * CyrofenContentSearchProvider with SearchProviders.Instance, then waits until the online catalog
 * read has finished, whether it succeeded or not. It then runs a template search through
 * TemplateProvider and a hybrid search over a VirtualFolder tree with a Local and an Online
 * branch, and prints both result lists. The hybrid search is given a dispatcher thread that Main
 * starts itself, and its merged results are copied on that thread. Every wait is a poll through
 * WaitFor, which gives up after about ten seconds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Cyrofen.Utilities;
using Providers;

namespace Example
{
    /// <summary>
    /// Does the host's part: registers the providers, then runs a template search and a hybrid
    /// search and prints what they find. Example.exe [serviceUrl] [keywords]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The provider builds the catalog address by appending catalog.json to this string, so
            // the URL needs its trailing slash.
            string serviceUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
            // As a single token, *.* matches every name.
            string keywords = args.Length > 1 ? args[1] : "*.*";

            FileSystemProvider local = new FileSystemProvider(AppBoxInfo.GetInstance().AppInstalledContentDir);
            CyrofenContentSearchProvider online = new CyrofenContentSearchProvider(serviceUrl);
            SearchProviders.Instance.LocalSearchProvider = local;
            SearchProviders.Instance.CyrofenContentSearchProvider = online;
            // CategoryCacheProgress reaches 100 at the end of the catalog read on success and on
            // failure, so IsAvailable is what tells the two apart.
            WaitFor(() => online.CategoryCacheProgress == 100);
            Console.WriteLine("Online content at " + serviceUrl + " available: " + online.IsAvailable);

            TemplateProvider templates = new TemplateProvider { FileFormatVersionSupported = 12.0 };
            Thread.Sleep(500); // the online categories join on a thread of their own
            Console.WriteLine("Template types: " + string.Join(", ", templates.GetTemplateTypes()));
            Console.WriteLine("Template industries: " + string.Join(", ", templates.GetTemplateIndustries()));

            ITemplateSearch search = templates.NewTemplateSearch(null);
            // This is null when no template types are known, and a null type sets no type filter.
            search.TemplateType = templates.GetTemplateTypes().FirstOrDefault();
            search.Keywords = keywords;
            search.StartSearch(true);
            // StartSearch only starts a background worker and returns at once, so the results must
            // be polled for.
            WaitForResults(search);
            Console.WriteLine("Template search, type " + search.TemplateType + ", keywords " + keywords + ":");
            Print(search.Results.ToArray());

            Dispatcher uiThread = null;
            // The dispatcher is captured on the new thread before its message loop starts, so
            // uiThread stays null until that thread has run; the wait below covers this.
            Thread thread = new Thread(() => { uiThread = Dispatcher.CurrentDispatcher; Dispatcher.Run(); });
            thread.IsBackground = true;
            thread.Start();
            WaitFor(() => uiThread != null);

            VirtualFolder all = new VirtualFolder { Title = "All content" };
            all.Subfolders.Add(new VirtualFolder { Title = "Local", BaseProvider = local,
                BaseFolder = new FileSystemFolder(AppBoxInfo.GetInstance().AppInstalledContentDir) });
            all.Subfolders.Add(new VirtualFolder { Title = "Online", BaseProvider = online });
            ISearch hybrid = new HybridProvider { UIThread = uiThread }.NewSearch(all, true);
            hybrid.Keywords = keywords;
            hybrid.Recursive = true;
            hybrid.StartSearch(true);
            WaitForResults(hybrid);
            Console.WriteLine("Hybrid search, keywords " + keywords + ":");
            // The results change on the UI thread, so they are read there.
            ISearchResultViewModel[] merged = null;
            // The copy is queued to the dispatcher thread, and merged stays null until it has run
            // there.
            uiThread.BeginInvoke(DispatcherPriority.Normal, new Action(() => merged = hybrid.Results.ToArray()));
            WaitFor(() => merged != null);
            Print(merged);
            // Ends Dispatcher.Run so the background thread can exit.
            uiThread.InvokeShutdown();
        }

        private static void Print(ISearchResultViewModel[] results)
        {
            // Each result is printed as its title, then its URI.
            foreach (ISearchResultViewModel result in results)
                Console.WriteLine("  " + result.Title + "  " + result.URI);
            Console.WriteLine("  (" + results.Length + " results)");
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Checks every 50 ms and stops after 200 sleeps, that is 10000 ms, without any error,
            // so the caller carries on even if the condition never became true.
            for (int waited = 0; !condition() && waited < 10000; waited += 50)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Until the search is done and its results stop changing.
        /// </summary>
        private static void WaitForResults(ISearch search)
        {
            // After Progress reaches 100, the count is sampled every 300 ms until two samples
            // agree. For example, counts of 5, 8 and 8 end the wait after the third sample.
            WaitFor(() => search.Progress == 100);
            int count;
            do
            {
                count = search.Results.Count;
                Thread.Sleep(300);
            } while (count != search.Results.Count);
        }
    }
}
