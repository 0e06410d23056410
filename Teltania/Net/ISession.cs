/*
 * Session data: user identifier, authentication state and parameters.
 */
namespace Teltania.Net
{

    public interface ISession
    {
        object UserId { get; }
        bool IsAuthenticated { get; }
        ISessionParameters Parameters { get; }
    }
}
