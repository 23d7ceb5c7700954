/*
 * Mutable argument bundle holding a tour id, a resolution and an auth token.
 */
namespace Domain.UseCases
{
    public struct GetTourFilesParams
    {
        public int    TourId;
        public int    Resolution;
        public string AuthToken;
    }
}
