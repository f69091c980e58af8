using System.Runtime.Serialization;

namespace Providers
{
    /// <summary>
    /// One entry of the online content service's catalog.json. Uri, Thumbnail and LargeImage are
    /// relative to the service URL.
    /// </summary>
    [DataContract]
    public class CatalogEntry
    {
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// The Id of the folder holding this entry; absent at the top.
        /// </summary>
        [DataMember]
        public string Parent { get; set; }

        [DataMember]
        public bool IsFolder { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// An AssetType name.
        /// </summary>
        [DataMember]
        public string AssetType { get; set; }

        [DataMember]
        public string Uri { get; set; }

        [DataMember]
        public string Thumbnail { get; set; }

        [DataMember]
        public string LargeImage { get; set; }

        /// <summary>
        /// True for an item that is not browsable.
        /// </summary>
        [DataMember]
        public bool Hidden { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public CachedMetaData MetaData { get; set; }
    }
}
