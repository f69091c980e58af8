using System;

namespace Providers
{
    /// <summary>
    /// The providers the application registered.
    /// </summary>
    public class SearchProviders
    {
        private static readonly SearchProviders m_instance = new SearchProviders();

        public static SearchProviders Instance
        {
            get { return m_instance; }
        }

        public IProvider LocalSearchProvider { get; set; }

        public IProvider CyrofenContentSearchProvider { get; set; }

        /// <summary>
        /// The registered provider with this Guid, else null.
        /// </summary>
        public IProvider FindProviderById(Guid id)
        {
            foreach (IProvider provider in new[] { LocalSearchProvider, CyrofenContentSearchProvider })
            {
                if (provider != null && provider.Guid == id)
                    return provider;
            }
            return null;
        }
    }
}
