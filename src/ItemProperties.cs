namespace Providers
{
    /// <summary>
    /// The properties shown for one item.
    /// </summary>
    public struct ItemProperties
    {
        public string Name;
        public string Location;
        public string Descr;
        public string Provider;
        public string thumbnailUri;
    }
}
