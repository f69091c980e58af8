namespace Providers
{
    /// <summary>
    /// The state of one transfer of items.
    /// </summary>
    public interface ITransferContext
    {
    }
}
