/*
 * Binds gateway and presentation services into the container. The two routers come from serialized
 * scene references. Other MonoBehaviour services are found in the scene hierarchy and created
 * eagerly, while plain classes become singletons that are created on first use.
 * DomainDependencyInstaller resolves several of these bindings, including ITourLauncherService,
 * ITourStateObservableRepository, ICurrentMetaRepository and IUpdateInfoRepository.
 */
using App.Gateways;
using App.Gateways.TourLauncher;
using App.Presentation;
using App.Presentation.Lobby;
using Domain.Contracts;
using UnityEngine;
using Zenject;

namespace App.Di
{
	public class GatewaysDependencyInstaller : MonoInstaller
	{
		/// <summary>
		/// Both routers are assigned in the inspector and bound as given, under their own type and
		/// their interfaces.
		/// </summary>
		[SerializeField]
		private WorldSpaceRouter worldSpaceRouter;
		[SerializeField]
		private MonitorSpaceRouter monitorSpaceRouter;

		public override void InstallBindings()
		{
			Container.BindInterfacesAndSelfTo<WorldSpaceRouter>().FromInstance(worldSpaceRouter);
			Container.BindInterfacesAndSelfTo<MonitorSpaceRouter>().FromInstance(monitorSpaceRouter);
					
			BindMonoBehaviour<UltimateUiController>();
			BindMonoBehaviour<FrontSpaceRouter>();


			// FromComponentInHierarchy searches the loaded scene for a component implementing the
			// interface. NonLazy resolves it at container start rather than on first injection.
			Container.Bind<ITourLauncherService>().FromComponentInHierarchy().AsSingle().NonLazy();
			Container.Bind<IInterruptionNotificator>().FromComponentInHierarchy().AsSingle().NonLazy();

			BindAsSingle<ITourStateObservableRepository, Gateways.TourStateObservableRepository>();
			BindAsSingle<ICurrentUserStorage, CurrentUserStorage>();
			BindAsSingle<ICurrentMetaRepository, Gateways.TourMetaDataRepository.CurrentMetaRepository>();

			Container.Bind<HasHeadsetRepository>().AsSingle();
			Container.Bind<IsDemoTourService>().AsSingle();
			Container.Bind<IUpdateInfoRepository>().To<UpdateInfoRepository>().AsSingle();
			Container.Bind<CacheSupportAssetAccessor>().To<CacheSupportAssetAccessor>().AsSingle();

		}

		/// <summary>
		/// Binds T under its own type and all its interfaces to a scene component, created at
		/// container start.
		/// </summary>
		private IfNotBoundBinder BindMonoBehaviour<T>()
		{
			return Container.BindInterfacesAndSelfTo<T>().FromComponentInHierarchy().AsSingle().NonLazy();
		}

		private ConcreteIdArgConditionCopyNonLazyBinder BindAsSingle<T, TR>() where TR : T
		{
			return Container.Bind<T>().To<TR>().AsSingle();
		}

		/// <summary>
		/// Binding with an id means only injection points asking for the same id receive TR.
		/// </summary>
		private ConcreteIdArgConditionCopyNonLazyBinder BindWithId<T, TR>(object id) where TR : T
		{
			return Container.Bind<T>().WithId(id).To<TR>().AsSingle();
		}
	}
}
