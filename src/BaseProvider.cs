using System;

namespace Providers
{
    /// <summary>
    /// The base of every provider. Each provider overrides one of the two NewSearch forms; each
    /// form calls the other by default.
    /// </summary>
    public abstract class BaseProvider : SearchDataSource, IProvider
    {
        public abstract string FeatureID { get; }

        public abstract Guid Guid { get; }

        public abstract bool IsDefaultChecked { get; }

        public abstract bool SupportsChildFolders { get; }

        public abstract bool IsLibrary { get; }

        public abstract bool IsAvailable { get; set; }

        public virtual string Title
        {
            get { return FeatureID; }
        }

        public virtual bool AllowFoldersDrag
        {
            get { return false; }
        }

        public virtual bool SupportsActionPopup
        {
            get { return false; }
        }

        public virtual ISearch NewSearch(ISearchFolder searchScope)
        {
            return NewSearch(searchScope, false);
        }

        public virtual ISearch NewSearch(ISearchFolder searchScope, bool bSearching)
        {
            return NewSearch(searchScope);
        }
    }
}
