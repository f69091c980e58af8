namespace Providers
{
    /// <summary>
    /// The base of the search result view models.
    /// </summary>
    public abstract class ItemViewModel : ISearchResultViewModel
    {
        private string m_title;

        protected ItemViewModel(IProvider provider, ISearchResultItem model)
        {
            Provider = provider;
            Model = model;
        }

        public IProvider Provider { get; private set; }

        public ISearchResultItem Model { get; private set; }

        /// <summary>
        /// An assigned title wins over the model's.
        /// </summary>
        public virtual string Title
        {
            get { return m_title ?? Model.Title; }
            set { m_title = value; }
        }

        public string URI
        {
            get { return Model.URI; }
        }

        public string ShortCutTargetPath { get; protected set; }

        /// <summary>
        /// The shortcut's target, else the item itself.
        /// </summary>
        public string TargetPath
        {
            get { return ShortCutTargetPath ?? URI; }
        }

        /// <summary>
        /// The online item kept with a local result of the same content.
        /// </summary>
        public WebItemViewModel ItemForSCI { get; set; }

        public abstract bool IsBorderVisible { get; }

        public abstract bool CanNavigateTo { get; }

        public abstract bool IsDraggable { get; }

        public abstract bool SupportsActionPopup { get; }

        public virtual bool IsCompositeAvailable
        {
            get { return Model.LargeImageUrl != null; }
        }
    }
}
