/*
 * Synchronous getter and setter for the current TourMetaData instance.
 */
using Core.Utils.TourMetaDataDeserializing;

namespace Domain.Contracts
{
    public interface ICurrentMetaRepository
    {
        TourMetaData Get();
        void Set(TourMetaData data);
    }
}
