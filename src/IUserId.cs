namespace Reptile
{
    public interface IUserId
    {
        /// <summary>
        /// The platform's own id of the user.
        /// </summary>
        object Identifier { get; }

        string UserName { get; }

        bool IsValid { get; }
    }
}
