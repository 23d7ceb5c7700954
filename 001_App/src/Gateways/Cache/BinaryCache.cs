/*
 * Downloads cached bytes for a Uri key. The key becomes a record id through its absolute form, and
 * the record's Destination is resolved against the cache database's Domain and fetched with a web
 * request. Raw bytes are written to disk unchanged.
 */
using System;
using System.IO;
using Domain.Contracts.Cache;
using Domain.Entities;
using UnityEngine;
using UnityEngine.Networking;
using UniRx.Async;
using System.Threading;

namespace App.Gateways.Cache
{
    public class BinaryCache : DatabaseBasedCache<Uri, byte[]>
    {
        public BinaryCache(ICacheDatabase cacheDatabase) : base(cacheDatabase)
        {
        }

        /// <summary>
        /// A missing record yields null without any request; otherwise the awaited response body is
        /// returned as it is.
        /// </summary>
        protected override async UniTask<byte[]> GetData(CacheRecord? rec, 
            CancellationToken token = default)
        {
            if (rec == null)
            {
                return null;
            }

            using (var request = UnityWebRequest.Get(new Uri(cacheDatabase.Domain, rec.Value.Destination)))
            {
                var result = await request.SendWebRequest().ConfigureAwait(cancellation: token);
                return result.downloadHandler.data;
            }
        }

        protected override void WriteToDisk(string filePath, byte[] data)
        {
            File.WriteAllBytes(filePath, data);
        }

        protected override string ToDatabaseKey(Uri key)
        {
            return key.AbsoluteUri;
        }
    }
}
