/*
 * Holds the fields of one online catalog item, copies them into ItemProperties, and transfers the
 * item by downloading URI into the target folder under FileName. UniqueID is parsed from the
 * provider's item id, and ProviderID and the Provider property read through the provider passed
 * in.
 */
using System;
using System.IO;
using System.Net;

namespace Providers
{
    /// <summary>
    /// One item of a web provider.
    /// </summary>
    public class WebItem : ISearchResultItem
    {
        private readonly string m_fileName;
        private Guid m_uniqueID;

        public WebItem(IProvider provider, string id, string title, AssetType assetType, string description,
            string uri, string compositeURI, string thumbURI, string fileName, bool isBrowsable, long fileSize)
        {
            ProviderInstance = provider;
            ProviderItemID = id;
            // TryParse's return value is not checked, so an id that is not a Guid leaves UniqueID
            // at the value TryParse gives on failure instead of throwing.
            Guid.TryParse(id, out m_uniqueID);
            Title = title;
            AssetType = assetType;
            Description = description;
            URI = uri;
            LargeImageUrl = compositeURI;
            SmallImageUrl = thumbURI;
            m_fileName = fileName;
            IsBrowsable = isBrowsable;
            FileSize = fileSize;
        }

        public IProvider ProviderInstance { get; private set; }

        public Guid ProviderID
        {
            get { return ProviderInstance.Guid; }
        }

        public string ProviderItemID { get; private set; }

        public Guid UniqueID
        {
            get { return m_uniqueID; }
        }

        public string Title { get; private set; }

        public AssetType AssetType { get; private set; }

        public string Description { get; private set; }

        public string URI { get; private set; }

        public string LargeImageUrl { get; private set; }

        public string SmallImageUrl { get; set; }

        public string WebsiteUrl
        {
            // The same address as URI, so the Location shown in properties is the address Download
            // reads from.
            get { return URI; }
        }

        public bool IsBrowsable { get; private set; }

        public long FileSize { get; private set; }

        public virtual string FileName
        {
            get { return m_fileName; }
        }

        public virtual object Thumbnail
        {
            get { return SmallImageUrl; }
        }

        public virtual void GetProperties(ref ItemProperties props)
        {
            props.Name = Title;
            props.Location = WebsiteUrl;
            props.Descr = Description;
            // Reads through ProviderInstance, so this needs a non-null provider.
            props.Provider = ProviderInstance.Title;
            props.thumbnailUri = SmallImageUrl;
        }

        /// <summary>
        /// Downloads the item into the target folder.
        /// </summary>
        public virtual bool OnTransfer(ITransferContext context, ITransferTarget target, bool bMove)
        {
            // The file keeps FileName inside target.Path, and File.Create replaces any file
            // already there.
            return Download(Path.Combine(target.Path, FileName));
        }

        /// <summary>
        /// Writes the bytes at URI to path, calling progress(done, total) after each block and
        /// stopping when it returns false. True when the whole item was written.
        /// </summary>
        protected virtual bool Download(string path, Func<long, long, bool> progress = null)
        {
            // Any failure, whether in the request, the response or the file, ends as false; a file
            // already created stays on disk with whatever was written.
            try
            {
                using (WebResponse response = WebRequest.Create(URI).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(path))
                {
                    // Reads in blocks of 64 KB.
                    byte[] buffer = new byte[65536];
                    long done = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        // For a 150000-byte item the callback gets 65536, 131072 and then 150000
                        // as done; total is the response's ContentLength, which WebResponse
                        // reports as -1 when the server sends no length.
                        if (progress != null && !progress(done, response.ContentLength))
                            return false;
                    }
                }
                // Reached only when the stream ended without the callback stopping it.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
