/*
 * Caches strings as text files through DatabaseBasedCache, using the string key unchanged as the
 * database key. Reading resolves the record's relative destination against the domain URI and
 * loads it with StringAccessor. A missing record yields null.
 */
using System;
using System.IO;
using System.Threading;
using App.Gateways.Cache;
using App.Gateways.Database;
using Core.DefaultBehaviours;
using Domain.Contracts.Cache;
using UniRx.Async;
using JetBrains.Annotations;
using UnityEngine;

namespace App.Gateways.Cache
{
    public class StringCache : DatabaseBasedCache<string, string>
    {
		public StringCache([NotNull] ICacheDatabase cacheDatabase) : 
			base(cacheDatabase)
		{
			
		}

		protected override async UniTask<string> GetData(Domain.Entities.CacheRecord? rec, CancellationToken token = default(CancellationToken))
		{
			return !rec.HasValue ? null : await StringAccessor.Get(new Uri(cacheDatabase.Domain, rec.Value.Destination), token);
		}

		protected override void WriteToDisk(string filePath, string data)
		{
			File.WriteAllText(filePath, data);
		}

		/// <summary>
		/// Because the key is used unchanged, any StringCache on the same database sees the same
		/// entries, including TourMetaCache's "meta" keys.
		/// </summary>
		protected override string ToDatabaseKey(string key)
		{
			return key;
		}
    }
}
