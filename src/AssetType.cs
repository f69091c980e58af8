namespace Providers
{
    /// <summary>
    /// The kinds of content a search result can be. Blend and Animate stay last and adjacent:
    /// view models test the range between them.
    /// </summary>
    public enum AssetType
    {
        None,
        Unknown,
        Template,
        Vector,
        Photo,
        Font,
        VectorPattern,
        BitmapPattern,
        Fill,
        PhotoFrame,
        PhotoObject,
        ImageList,
        Blend,
        Animate
    }
}
