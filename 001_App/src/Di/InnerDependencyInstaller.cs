/*
 * Sets the frame rate, makes sure the cache folder exists, opens one Database on it and registers
 * that single instance under its concrete type and three interfaces. The typed caches bound
 * afterwards all wrap this same Database, so they keep their records in one store.
 */
using System;
using App.Gateways;
using App.Gateways.Cache;
using App.Gateways.Database;
using App.Gateways.TourLauncher;
using App.Presentation;
using Domain.Contracts.Cache;
using Domain.Entities;
using Domain.UseCases;
using UnityEngine;
using Zenject;

namespace App.Di
{
	public class InnerDependencyInstaller : MonoInstaller
	{
		/// <summary>
		/// Configured values at or below 30 leave Application.targetFrameRate untouched. For
		/// example, 60 is applied but 30 is not.
		/// </summary>
		private const int MinimalFrameRate = 30;

		public override void InstallBindings()
		{
			var frameRateConfig = Configuration.Value<int>(Cfg.Fps);
			if (frameRateConfig > MinimalFrameRate)
			{
				Application.targetFrameRate = frameRateConfig;
			}

			var cachePath = AppPath.Cache;
			// The folder is created before Open, which is given its absolute URI.
			if (!CreateCacheStorage.Exists(cachePath))
				CreateCacheStorage.Execute(cachePath);

			var db = new Gateways.Database.Database();
			db.Open(new Uri(cachePath, UriKind.Absolute));


			// AsCached makes all four contract types resolve to this one db object.
			Container.Bind(typeof(Database), typeof(ITourCacheRecord), typeof(ICacheLinker), typeof(ICacheDatabase))
					.FromInstance(db).AsCached();

			Container.Bind<ICache<Uri, UnityEngine.Texture2D>>()
					.FromInstance(new TextureCache(db)).AsCached();
			Container.Bind<ICache<string, string>>()
					.FromInstance(new StringCache(db)).AsCached();
			Container.Bind<ITourMetaCache>()
					.FromInstance(new TourMetaCache(db)).AsCached();
			Container.Bind<ICache<Uri, byte[]>>()
					.FromInstance(new BinaryCache(db)).AsCached();
			Container.Bind<ManipulatingManager>().FromComponentInHierarchy().AsSingle();

		}
	}
}
