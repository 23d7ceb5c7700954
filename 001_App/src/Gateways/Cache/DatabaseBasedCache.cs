/*
 * Base cache that stores each value as a file under the database's domain folder and records a
 * key-to-relative-path entry in cacheDatabase. Subclasses supply the key conversion, the file
 * write and the file read. Get looks up the record, which may be absent, and hands it to GetData.
 * Put does all its work synchronously and returns an already completed task.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Domain.Contracts.Cache;
using Domain.Entities;
using UniRx.Async;

namespace App.Gateways.Cache
{
	public abstract class DatabaseBasedCache<T, TR> : ICache<T, TR>
	{
		protected readonly ICacheDatabase cacheDatabase;

		protected abstract UniTask<TR> GetData(CacheRecord? rec, CancellationToken token = default(CancellationToken));

		protected abstract void WriteToDisk(string filePath, TR data);

		protected abstract string ToDatabaseKey(T key);

		public DatabaseBasedCache(ICacheDatabase cacheDatabase)
		{
			this.cacheDatabase = cacheDatabase;
		}

		public async UniTask<TR> Get(T id, CancellationToken token = default(CancellationToken))
		{
			var record = cacheDatabase.Get(ToDatabaseKey(id));
			return await GetData(record, token);
		}

		public UniTask Put(T id, TR data, bool replace = false)
		{
			// Without replace, an existing key is kept and the new data is discarded.
			if (!replace && Has(id))
				return UniTask.CompletedTask;

			var guid = Guid.NewGuid();
			// The first six hex digits of the GUID, taken as a number modulo 15, choose a
			// subfolder from 0 to 14. For example, a GUID starting with 00001f gives 31 % 15 = 1,
			// so the path is "1/<guid>.bytes".
			var bucket = int.Parse(guid.ToString().Substring(0, 6), NumberStyles.HexNumber) % 15;
			var relativePath = $"{bucket}/{guid}.bytes";
			var filePath = Path.Combine(cacheDatabase.Domain.LocalPath, relativePath);
			var directory = Path.GetDirectoryName(filePath);
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			// The file is written before the record is added, so if WriteToDisk throws, no record
			// is stored. Only the relative path goes into the record, and subclasses resolve it
			// against cacheDatabase.Domain when reading.
			WriteToDisk(filePath, data);
			cacheDatabase.Put(new CacheRecord { Id = ToDatabaseKey(id), Destination = relativePath });
			return UniTask.CompletedTask;
		}

		public bool Has(T id)
		{
			return cacheDatabase.Has(ToDatabaseKey(id));
		}
	}
}
