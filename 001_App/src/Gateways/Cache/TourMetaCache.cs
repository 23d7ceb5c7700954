/*
 * Stores tour meta JSON as StringCache entries under the key "meta" plus the tour id, so tour 42
 * uses "meta42". Put always replaces, so the newest meta overwrites any older one.
 */
using System.Threading;
using Domain.Contracts.Cache;
using UniRx.Async;

namespace App.Gateways.Cache
{
	public class TourMetaCache : StringCache, ITourMetaCache
	{
		private static string TourIdToMetaKeyRule(int tourId)
		{
			return $"meta{tourId}";
		}

		public TourMetaCache(ICacheDatabase cacheDatabase) : base(cacheDatabase) 
		{

		}

		public UniTask<string> Get(int tourId, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Get(TourIdToMetaKeyRule(tourId), cancellationToken);
		}

		public void Put(int tourId, string raw)
		{
			Put(TourIdToMetaKeyRule(tourId), raw, true);
		}
	}
}
