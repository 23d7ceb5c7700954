/*
 * Caches Texture2D objects as PNG files keyed by their absolute URI, on top of DatabaseBasedCache.
 * Its Put skips storing a texture that matches the default pattern tested below.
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
	public class TextureCache : DatabaseBasedCache<Uri, Texture2D>
	{
		public TextureCache([NotNull] ICacheDatabase cacheDatabase) :
			base(cacheDatabase)
		{

		}

		/// <summary>
		/// A texture passing all three tests (8 by 8 pixels, with pixel (0, 4) exactly red) counts
		/// as the default texture.
		/// </summary>
		private static bool IsDefaultUwrTexture(Texture2D tex)
		{
			return tex.width == 8 && tex.height == 8 && tex.GetPixel(0, 4) == Color.red;
		}

		protected override async UniTask<Texture2D> GetData(Domain.Entities.CacheRecord? rec, CancellationToken token)
		{
			return !rec.HasValue ? null : await Texture2DAccessor.Get(new Uri(cacheDatabase.Domain, rec.Value.Destination),
					   token);
		}

		protected override void WriteToDisk(string filePath, Texture2D data)
		{
			// The data is PNG-encoded even though the base class names the file with a .bytes
			// extension.
			var bytes = data.EncodeToPNG();
			File.WriteAllBytes(filePath, bytes);
		}

		public new UniTask Put(Uri key, Texture2D tex, bool replace = false)
		{
			// check on default uwr texture, with base.Put so as not to create an infinite loop
			if (!IsDefaultUwrTexture(tex))
				return base.Put(key, tex, replace);

			return UniTask.CompletedTask;
		}

		protected override string ToDatabaseKey(Uri key)
		{
			// Keys are compared by their absolute form, so two Uri objects with the same
			// AbsoluteUri share one entry.
			return key.AbsoluteUri;
		}
	}
}
