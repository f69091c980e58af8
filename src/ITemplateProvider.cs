using System.Collections.Generic;

namespace Providers
{
    /// <summary>
    /// A provider of templates, with their categories and cached metadata.
    /// </summary>
    public interface ITemplateProvider : IProvider
    {
        ITemplateSearch NewTemplateSearch(ISearchFolder searchScope);

        List<string> GetTemplateTypes();

        List<string> GetTemplateIndustries();

        CachedMetaData GetCachedMetaData(string filePath);

        /// <summary>
        /// Search results by template type and industry, or null when nothing is cached.
        /// </summary>
        Dictionary<string, SearchList<ISearchResultViewModel>> CategoryDictionary { get; }

        double CategoryCacheProgress { get; }
    }
}
