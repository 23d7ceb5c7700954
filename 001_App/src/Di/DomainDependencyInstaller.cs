/*
 * Builds the domain use cases by hand and registers each one as a single shared instance in the
 * Zenject container. One Api client is made from configuration values, the application version and
 * two fixed constants, then handed to every use case that talks to the server. The database and
 * caches are resolved from bindings that other installers must have made before this runs. Objects
 * are created in dependency order: GetTourFiles, GetTourMeta and AddTourMetaToCache exist before
 * CacheTourFiles and LaunchTourUseCase, which take them as arguments.
 */
using System;
using System.Collections.Generic;
using App.Gateways;
using App.Gateways.Cache;
using App.Gateways.Database;
using App.Gateways.Server;
using Domain.Contracts;
using Domain.Contracts.Cache;
using Domain.Entities;
using Domain.UseCases;
using Domain.UseCases.Api;
using Domain.UseCases.Authorization;
using Domain.UseCases.Playing;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace App.Di
{
	public class DomainDependencyInstaller : MonoInstaller
	{
		private const string ApiClientType = "windowsplayer";
		private const string ApiVersion = "2.0";

		public override void InstallBindings()
		{
			// Configuration must already be loaded when this runs, because the domains and
			// language are read here. In the shown code, loading happens in
			// ProjectDependencyMonoInstaller.InstallBindings.
			var api = new Domain.UseCases.Api.Api(
				Configuration.Value<string>(Cfg.AppDomain),
				Configuration.Value<string>(Cfg.ApiDomain),
				ApiClientType,
				Application.version,
				ApiVersion,
				Configuration.Value<string>(Cfg.Lang),
				new ProjectDependencyMonoInstaller.JsonConverter<UsersDotAuthorizeResponse>()
			);
			// BindInterfacesAndSelfTo registers this one instance under the Api type and under
			// every interface it implements.
			Container.BindInterfacesAndSelfTo<Domain.UseCases.Api.Api>().FromInstance(api).AsSingle();
			// Resolve runs immediately, so a Database binding must already exist in the container,
			// as InnerDependencyInstaller provides. Zenject throws at this point if it is missing.
			var database =
				Container.Resolve<Gateways.Database.Database>();

			Container.Bind<CheckIfTourDeprecated>().FromInstance(new CheckIfTourDeprecated(database, api)).AsSingle();

			var stringCache =
				Container.Resolve<ICache<string, string>>();

			// DeserializeTourFiles is passed as the parser for the raw tour file list.
			var getTourFiles = new GetTourFiles(api, stringCache, DeserializeTourFiles);
			Container.Bind<GetTourFiles>().FromInstance(getTourFiles).AsSingle();

			// This TourMetaCache is a separate object from the ITourMetaCache bound in
			// InnerDependencyInstaller. Both sit on the same database with the same key rule, so
			// they see the same entries. GetTourMeta and AddTourMetaToCache share this instance.
			var tourMetaCache = new TourMetaCache(database);
			var getTourMeta = new GetTourMeta(api, tourMetaCache);
			Container.Bind<GetTourMeta>().FromInstance(getTourMeta).AsSingle();

			var addTourMetaToCache = new AddTourMetaToCache(tourMetaCache);
			Container.Bind<AddTourMetaToCache>().FromInstance(addTourMetaToCache).AsSingle();

			Container.Bind<GetEstatesList>()
				.FromInstance(new GetEstatesList(api, stringCache,
					new ProjectDependencyMonoInstaller.JsonConverter<Estate[]>()))
				.AsSingle();
			Container.Bind<GetPortfolioEstatesList>()
				.FromInstance(new GetPortfolioEstatesList(api, stringCache,
					new ProjectDependencyMonoInstaller.JsonConverter<Estate[]>()))
				.AsSingle();

			// This new StringCache uses the same database as the resolved ICache<string, string>
			// and keeps keys unchanged. The tour lists therefore read and write the same records
			// as the estate lists.
			var toursStringCache = new StringCache(database);

			Container.Bind<GetToursList>()
				.FromInstance(new GetToursList(api, toursStringCache,
					new ProjectDependencyMonoInstaller.JsonConverter<TourBadge[]>()))
				.AsSingle();

			Container.Bind<GetPortfolioToursList>()
				.FromInstance(new GetPortfolioToursList(api, toursStringCache,
					new ProjectDependencyMonoInstaller.JsonConverter<TourBadge[]>()))
				.AsSingle();

			// These three come from bindings in GatewaysDependencyInstaller.
			var tourMeta = Container.Resolve<ICurrentMetaRepository>();
			var launcherService = Container.Resolve<ITourLauncherService>();
			var tourStateRepository = Container.Resolve<ITourStateObservableRepository>();
			Container.Bind<LaunchTourUseCase>()
				.FromInstance(
					new LaunchTourUseCase(launcherService, tourStateRepository, tourMeta, getTourMeta, database))
				.AsSingle();
			Container.Bind<StopTourUseCase>()
				.FromInstance(new StopTourUseCase(tourStateRepository, launcherService, tourMeta))
				.AsSingle();

			Container.Bind<LoginUseCase>().FromInstance(new LoginUseCase(api)).AsSingle();
			Container.Bind<LogoutUseCase>().FromInstance(new LogoutUseCase(api)).AsSingle();
			Container.Bind<GetFloorsUseCase>().FromInstance(new GetFloorsUseCase(tourMeta)).AsSingle();
			var textureCache =
				Container
					.Resolve<ICache<Uri, Texture2D>>();
			Container.Bind<GetPreviewImageUseCase>().FromInstance(new GetPreviewImageUseCase(textureCache)).AsSingle();
			var updater = Container.Resolve<IUpdateInfoRepository>();
			Container.Bind<AppUpdateUseCase>().FromInstance(new AppUpdateUseCase(updater)).AsSingle();
			var binaryCache =
				Container.Resolve<ICache<Uri, byte[]>>();
			// The one Database object fills two parameters, since it is bound under several
			// interfaces.
			var cacheTourFiles = new CacheTourFiles(getTourFiles, binaryCache, database, database, getTourMeta,
				addTourMetaToCache);
			Container.Bind<CacheTourFiles>().FromInstance(cacheTourFiles).AsSingle();
			Container.Bind<QueueCacheTourFiles>().FromInstance(new QueueCacheTourFiles(cacheTourFiles)).AsSingle();
			Container.Bind<DeleteTourCache>()
				.FromInstance(new DeleteTourCache(database,
					database, database)).AsSingle();
		}

		/// <summary>
		/// Parses raw as a JSON array, takes the "files" array of its first element and converts
		/// each entry to a TourFile. For example, [{"files":[{…},{…}]}] yields two TourFile
		/// objects. An empty outer array or a missing or non-array "files" leaves a null, and an
		/// exception is thrown.
		/// </summary>
		private static IEnumerable<TourFile> DeserializeTourFiles(string raw)
		{
			var tileFilesRaw = JArray.Parse(raw).First["files"] as JArray;
			var res = new List<TourFile>();
			foreach (var jToken in tileFilesRaw)
			{
				res.Add(jToken.ToObject<TourFile>());
			}

			return res;
		}
	}
}
