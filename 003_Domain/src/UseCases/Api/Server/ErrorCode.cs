/*
 * Server error codes; EstateNotFound is pinned explicitly to 204.
 */
namespace Domain.UseCases.Api.Server
{
    public enum ErrorCode
    {
        EstateNotFound = 204
    }
}
