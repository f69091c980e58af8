/*
 * Checks model types on their own, with no provider or disk involved: the XML form of
 * MediaCollection, the JSON produced by CachedMetaData.ToString, the two title comparers, and
 * IconicObject's change notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using Providers;
using Xunit;

namespace Providers.Tests
{
    public class ModelTests
    {
        [Fact]
        public void MediaCollectionRoundTripsThroughXmlSerializerAsAttributes()
        {
            MediaCollection discs = new MediaCollection();
            discs.Add(new Disc { Label = "DISC1", ShortName = "Fonts", LongName = "1 Fonts", Guid = Guid.NewGuid(), Database = "Fonts" });
            discs.Add(new Disc { Label = "DISC2", ShortName = "Clipart", LongName = "2 Clipart", Guid = Guid.NewGuid(), Database = "Clipart" });
            XmlSerializer serializer = new XmlSerializer(typeof(MediaCollection));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, discs);

            // XmlSerializer is expected to write Disc members as attributes, not elements.
            Assert.Contains("Label=\"DISC1\"", writer.ToString());
            Assert.Contains("Guid=\"" + discs[1].Guid + "\"", writer.ToString());
            MediaCollection read = (MediaCollection)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(2, read.Count);
            Assert.Equal(discs[1].Guid, read[1].Guid);
            Assert.Equal("2 Clipart", read[1].LongName);
            Assert.Equal("Clipart", read[1].Database);
        }

        [Fact]
        public void CachedMetaDataToStringIsJsonOfItsDataMembers()
        {
            CachedMetaData metaData = new CachedMetaData { Title = "Card", CoreVersion = 12.5, Template_Type = "Cards", NumPages = 2 };
            string json = metaData.ToString();

            CachedMetaData read = (CachedMetaData)new DataContractJsonSerializer(typeof(CachedMetaData))
                .ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            Assert.Equal("Card", read.Title);
            Assert.Equal(12.5, read.CoreVersion);
            Assert.Equal("Cards", read.Template_Type);
            Assert.Equal(2, read.NumPages);
            // 14 colons mean 14 members in the JSON though only four were set, so unset members
            // are written too; none of the set values contains a colon.
            Assert.Equal(14, json.Split(':').Length - 1);
        }

        [Fact]
        public void SortersOrderFoldersAndResultsByTitle()
        {
            List<ISearchFolder> folders = new List<ISearchFolder>
            {
                new VirtualFolder { Title = "Online" }, new VirtualFolder { Title = "Local" }
            };
            folders.Sort(new SortFoldersByTitle());
            // Sorted by title, "Local" comes before "Online".
            Assert.Equal("Local", folders[0].Title);

            List<ISearchResultViewModel> results = new List<ISearchResultViewModel>
            {
                new FileSystemItemViewModel(null, "/b.cdt"), new FileSystemItemViewModel(null, "/C.cdt"), new FileSystemItemViewModel(null, "/a.cdt")
            };
            results.Sort(new SortSearchResultsByTitle());
            // "a, b, C" shows the order ignores case; an ordinal comparison would put "C" first.
            Assert.Equal(new[] { "a.cdt", "b.cdt", "C.cdt" }, results.ConvertAll(r => r.Title));
        }

        [Fact]
        public void NotifyPropertyChangedReachesHandlerWithExactName()
        {
            IconicObject source = new IconicObject();
            // Raising a change with no handler attached must not throw.
            source.NotifyPropertyChanged("Thumbnail");

            List<string> names = new List<string>();
            source.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            source.NotifyPropertyChanged("Thumbnail");
            // Only the notification raised after subscribing arrives, once, with the exact name
            // given.
            Assert.Equal(new[] { "Thumbnail" }, names);
        }
    }
}
