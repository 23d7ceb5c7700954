/*
 * Keeps the current tour metadata in memory; Get throws NullReferenceException until Set has
 * stored a non-null value.
 */
using Core.Utils.TourMetaDataDeserializing;
using Domain.Contracts;

namespace App.Gateways.TourMetaDataRepository
{
    public class CurrentMetaRepository : ICurrentMetaRepository
    {
        private TourMetaData value;

        public TourMetaData Get()
        {
            if (value == null)
            {
                throw new System.NullReferenceException($"CurrentMetaRepository :: Мета не задана");
            }
            return value;
        }

        public void Set(TourMetaData data)
        {
            // Passing null clears it, so Get throws again.
            value = data;
        }
    }
}
