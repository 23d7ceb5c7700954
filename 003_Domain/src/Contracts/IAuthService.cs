/*
 * Authentication contract: sign in with email, password and remember flag to get a User, sign out,
 * and read auth state and credentials.
 */
using UniRx.Async;
using Domain.Entities;

namespace Domain.Contracts
{
    public interface IAuthService
    {
        UniTask<User> Authentication(string email, string password, bool remember);
        UniTask Deauthentication();

        bool HasAuth { get; }
        string Credentials { get; }
    }
}
