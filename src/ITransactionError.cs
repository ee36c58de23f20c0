namespace Reptile
{
    /// <summary>
    /// An error raised by a storage transaction, which it carries so the handler can retry it.
    /// </summary>
    public interface ITransactionError : IError
    {
        ATransaction Transaction { get; }
    }
}
