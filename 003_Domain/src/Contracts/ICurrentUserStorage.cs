/*
 * Synchronous getter and setter holding the current User object.
 */
using Domain.Entities;

namespace Domain.Contracts
{
    public interface ICurrentUserStorage
    {
        User Get();
        void Set(User user);
    }
}
