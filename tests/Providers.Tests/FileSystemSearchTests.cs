using System.IO;
using System.Linq;
using Xunit;
using static Providers.Tests.TestContent;

namespace Providers.Tests
{
    public class FileSystemSearchTests
    {
        [Fact]
        public void RestartWhileRunningGivesOneSetOfResults()
        {
            string folder = NewFolder();
            for (int i = 0; i < 300; i++)
                File.WriteAllText(Path.Combine(folder, "Card" + i + ".cdt"), "");
            FileSystemProvider provider = new FileSystemProvider(folder);
            SearchProviders.Instance.LocalSearchProvider = provider;
            ISearch search = provider.NewSearch(null);
            search.Keywords = "card";

            search.StartSearch(true);
            search.StartSearch(true);
            Assert.True(search.Running);
            WaitFor(() => !search.Running);
            Assert.Equal(300, search.Results.Select(result => result.URI).Distinct().Count());
            Assert.Equal(300, search.Results.Count);
            Assert.Equal(100, search.Progress);

            search.Reset();
            Assert.Null(search.Keywords);
            Assert.Empty(search.Results);
            Assert.Equal(0, search.Progress);
        }
    }
}
