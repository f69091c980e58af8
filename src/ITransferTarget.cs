namespace Providers
{
    /// <summary>
    /// Where a transfer writes to.
    /// </summary>
    public interface ITransferTarget
    {
        /// <summary>
        /// The folder a transfer writes into.
        /// </summary>
        string Path { get; }
    }
}
