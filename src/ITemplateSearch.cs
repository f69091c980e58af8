namespace Providers
{
    /// <summary>
    /// A search that can be limited to one template type or industry.
    /// </summary>
    public interface ITemplateSearch : ISearch
    {
        string TemplateType { get; set; }

        string TemplateIndustry { get; set; }
    }
}
