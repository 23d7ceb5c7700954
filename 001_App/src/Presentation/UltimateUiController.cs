using System;
using App.Presentation.BadgesComponents;
using App.Presentation.Lobby;
using App.Presentation.LobbyTabBarComponent;
using App.Presentation.ToastComponent;
using Domain.Contracts;
using Domain.UseCases;
using Domain.UseCases.Playing;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Zenject;
using LobbyTabs = App.Presentation.LobbyTabBarComponent.LobbyTabBarDelegate.LobbyTabs;

namespace App.Presentation
{
    /// <summary>
    /// Drives the interface as a whole: the lobby and its tabs, sign-in, the update offer, going
    /// into a tour and back, the screen mode and quitting.
    /// </summary>
    public class UltimateUiController : MonoBehaviour, IInitializable
    {
        public enum ScreenMode
        {
            Windowed,
            Fullscreen
        }

        /// <summary>
        /// Lobby, then ToPlay while a tour launches, Play, and ToLobby on the way back.
        /// </summary>
        public enum State
        {
            Lobby,
            ToPlay,
            Play,
            ToLobby
        }

        public readonly ReactiveProperty<State> state = new ReactiveProperty<State>(State.Lobby);

        public ScreenMode screenMode { get; private set; }

        [SerializeField] private LobbyTabBarDelegate lobbyTabBarDelegate;

        [Inject] private MonitorSpaceRouter monitorSpaceRouter;
        [Inject] private WorldSpaceRouter worldSpaceRouter;
        [Inject] private FrontSpaceRouter frontSpaceRouter;
        [Inject] private LaunchTourUseCase launchTourUseCase;
        [Inject] private StopTourUseCase stopTourUseCase;
        [Inject] private AppUpdateUseCase appUpdateUseCase;
        [Inject] private ICurrentMetaRepository currentMetaRepository;
        [Inject] private ObserveLogoutHack observeLogout;

        public bool StateIs(State value) => state.Value == value;

        /// <summary>
        /// While a modal is open on the monitor, the headset shows the lock panel.
        /// </summary>
        public bool BannerLock
        {
            set
            {
                monitorSpaceRouter.BannerLock = value;
                frontSpaceRouter.BannerLock = value;
            }
        }

        /// <summary>
        /// The tabs exist before the routers' Start gives them to their tab bars; the lobby opens
        /// on the demo tab.
        /// </summary>
        public void Initialize()
        {
            lobbyTabBarDelegate.InitTabs();
            lobbyTabBarDelegate.CurrentTab.Value = (int)LobbyTabs.DemoTours;
            monitorSpaceRouter.lobbyTabBarDelegate = lobbyTabBarDelegate;
            worldSpaceRouter.lobbyTabBarDelegate = lobbyTabBarDelegate;
            screenMode = Screen.fullScreen ? ScreenMode.Fullscreen : ScreenMode.Windowed;
        }

        private async void Start()
        {
            monitorSpaceRouter.ToLobby();
            frontSpaceRouter.ToEmpty();

            // My tours asks the world router for the user's estates, which asks for sign-in first
            // when nobody is signed in.
            lobbyTabBarDelegate.CurrentTab
                .Subscribe(tab => worldSpaceRouter.ToEstates(tab == (int)LobbyTabs.DemoTours))
                .AddTo(this);
            worldSpaceRouter.IntentToAuth.Subscribe(_ => monitorSpaceRouter.OpenAuthModal()).AddTo(this);
            monitorSpaceRouter.IntentToAuthResult
                .Subscribe(signedIn => lobbyTabBarDelegate.CurrentTab.SetValueAndForceNotify(
                    (int)(signedIn ? LobbyTabs.MyTours : LobbyTabs.DemoTours)))
                .AddTo(this);
            observeLogout.logout.Subscribe(_ => lobbyTabBarDelegate.CurrentTab.Value = (int)LobbyTabs.DemoTours).AddTo(this);
            monitorSpaceRouter.SkipUpdate.Subscribe(_ => appUpdateUseCase.SkipCurrentUpdate()).AddTo(this);

            await OfferUpdate();
        }

        private async UniTask OfferUpdate()
        {
            try
            {
                if (!await appUpdateUseCase.CheckForUpdate()) return;
                var info = await appUpdateUseCase.GetUpdateInfo();
                monitorSpaceRouter.OpenUpdateModal(info.IsCritical, info.Message, info.DownloadLink);
            }
            catch (Exception e)
            {
                Debug.Log($"UltimateUiController :: update check failed : {e.Message}");
            }
        }

        /// <summary>
        /// Launches the tour from the lobby; a failure is shown as a toast and the lobby comes back.
        /// </summary>
        public async void IntentToPlay(int tourId)
        {
            if (!StateIs(State.Lobby)) return;

            state.Value = State.ToPlay;
            monitorSpaceRouter.CloseCurrentModal();
            monitorSpaceRouter.ToPrePlay();
            worldSpaceRouter.ToEmpty();
            frontSpaceRouter.ToSpinner();

            try
            {
                var tour = await launchTourUseCase.ExecuteAsync(tourId);
                frontSpaceRouter.ToEmpty();
                monitorSpaceRouter.ToPlay(tour, currentMetaRepository.Get());
                state.Value = State.Play;
            }
            catch (Exception e)
            {
                Toast.ErrorToast(e.Message, Toast.Long).Show();
                BackToLobby();
            }
        }

        public void IntentToLobby()
        {
            if (!StateIs(State.Play)) return;

            state.Value = State.ToLobby;
            frontSpaceRouter.ToSpinner();
            stopTourUseCase.Execute();
            BackToLobby();
        }

        /// <summary>
        /// The grid comes back as it was left: a tour list without reloading, an estate list
        /// reloaded.
        /// </summary>
        private void BackToLobby()
        {
            frontSpaceRouter.ToEmpty();
            monitorSpaceRouter.ToLobby();
            var grid = worldSpaceRouter.DataRefresher;
            if (grid.gridMode == DataRefresher.GridMode.Tours)
                worldSpaceRouter.ToToursCold();
            else
                worldSpaceRouter.ToEstates(grid.isDemo);
            state.Value = State.Lobby;
        }

        public void SetScreenMode(ScreenMode mode)
        {
            screenMode = mode;
            Screen.fullScreen = mode == ScreenMode.Fullscreen;
        }

        public void ApplicationQuit()
        {
            Application.Quit();
        }
    }
}
