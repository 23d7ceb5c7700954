/*
 * Arranges the monitor-side UI inside a RectTransform container. It switches between lobby, play
 * and empty layouts by clearing the container and adding the needed parts. At most one modal at a
 * time is shown: opening one first closes the current one. Modal outcomes are turned into closing,
 * a play intent, an auth result, an update skip or opening the update URL. Initialize must run
 * before the layout and modal methods, because it fetches the container they all use.
 */
using App.Gateways.TourLauncher;
using App.Presentation.ButtonsBarComponents;
using App.Presentation.ModalComponent;
using App.Presentation.Settings;
using App.Presentation.TabBarComponent;
using Core;
using Core.Utils.TourMetaDataDeserializing;
using Domain.UseCases.Authorization;
using TMPro;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.EventSystems;
using App.Presentation.LobbyTabBarComponent;
using System;

namespace App.Presentation
{
    using Gateways;

    public class MonitorSpaceRouter : MonoBehaviour, IInitializable
    {
        /// <summary>
        /// Emits true when the auth modal reports success and false when it is closed.
        /// </summary>
        public ReactiveCommand<bool> IntentToAuthResult = new ReactiveCommand<bool>();
        public ReactiveCommand SkipUpdate = new ReactiveCommand();

        [Inject] private HasHeadsetRepository HasHeadsetRepository;
        [Inject] private ManipulatingManager manipulatingManager;
        [Inject] private MonitorSpaceRouter monitorSpaceRouter;
        [Inject] private UltimateUiController uiController;
        [Inject] private LogoutUseCase logoutUseCase;

        [SerializeField] private ButtonsBarScriptableObject buttonsBarScriptableObject;
        private IContainer<RectTransform> root;
        [SerializeField] private GameObject modalBanner;

        #region Nodes

        [SerializeField] private ButtonsBar buttonsBar;
        [SerializeField] private RectTransform velvovexTopLeftIcon;

        [SerializeField] private LaunchByIdFrame launchByIdFrame;
        [SerializeField] private SettingsFrame settingsFrame;
        [SerializeField] private AuthFrame authFrame;
        [SerializeField] private UpdateFrame updateFrame;

        /// <summary>
        /// Set by OpenUpdateModal and read when the update modal asks to download.
        /// </summary>
        private string updateUrl;

        [SerializeField] private RectTransform playHeader;
        [SerializeField] private TextMeshProUGUI playHeaderText;

        [SerializeField] private RectTransform minimap;

        #endregion

        /// <summary>
        /// Assigned from code and handed to the tab bar in Start.
        /// </summary>
        [HideInInspector]
        public LobbyTabBarDelegate lobbyTabBarDelegate;
        [SerializeField] private TabBar tabBar;
        [Inject] private ObserveLogoutHack observeLogout;


        public void Initialize()
        {
            Debug.Log("MonitorSpaceRouter :: Initialize");
            root = GetComponent<IContainer<RectTransform>>();

            //settingsFrame
            Observable
                .Merge(settingsFrame.Success, settingsFrame.Close, launchByIdFrame.LaunchIntent.AsUnitObservable(), launchByIdFrame.Close, authFrame.Success, authFrame.Close)
                .Subscribe(unit =>
                {
                    CloseCurrentModal();
                });

            //launchByIdFrame
            launchByIdFrame.LaunchIntent
                .Subscribe(value =>
                {
                    uiController.IntentToPlay(value);
                });

            /* AUTH MODAL */
            authFrame.Close.Subscribe(unit =>
            {
                IntentToAuthResult.Execute(false);
            });
            authFrame.Success.Subscribe(unit =>
            {
                IntentToAuthResult.Execute(true);
            });

            /* UPDATE MODAL */
            updateFrame.IntentToSkip.Subscribe(unit =>
            {
                CloseCurrentModal();
                SkipUpdate.Execute();
            });

            // Opens whichever URL the last OpenUpdateModal call stored.
            updateFrame.IntentToDownload.Subscribe(unit =>
            {
                Application.OpenURL(updateUrl);
            });


            observeLogout.logout.Subscribe(_ =>
            {
                CloseCurrentModal();
            });
        }

        private void Start()
        {
            tabBar.Delegate = lobbyTabBarDelegate;
        }

        public void ToLobby()
        {
            Debug.Log("MonitorSpaceRouter :: ToLobby");

            // The buttons bar scheme is applied before the container is rebuilt, so the bar shows
            // its lobby buttons as soon as it is added.
            buttonsBar.ApplyScheme(buttonsBar.GetLobbyBarScheme());

            root.Clear();
            root.Add(buttonsBar.transform as RectTransform);
            root.Add(velvovexTopLeftIcon);
            root.Add(tabBar.transform as RectTransform);
        }

        public void ToPlay(ITourObject tourObject, TourMetaData meta)
        {
            Debug.Log("MonitorSpaceRouter :: ToPlay");

            // The play scheme is built from the tour object and its metadata. The header shows the
            // metadata title, and the minimap is added last.
            buttonsBar.ApplyScheme(buttonsBar.GetPlayBarScheme(tourObject, meta));

            root.Clear();

            root.Add(buttonsBar.transform as RectTransform);
            root.Add(velvovexTopLeftIcon);

            playHeaderText.text = meta.Title;
            root.Add(playHeader);

            root.Add(minimap);
        }


        public void OpenAuthModal()
        {
            OpenModal(authFrame);
        }

        public void OpenSettingsModal()
        {
            OpenModal(settingsFrame);
        }

        public void OpenLaunchByIdModal()
        {
            OpenModal(launchByIdFrame);
        }

        public void OpenUpdateModal(bool isCritical, string message, string updUrl)
        {
            updateFrame.IsCritical = isCritical;
            updateFrame.Message = message;
            updateUrl = updUrl;
            OpenModal(updateFrame);
        }

        /// <summary>
        /// Shows or hides this router's modal banner object.
        /// </summary>
        public bool BannerLock
        {
            get { return modalBanner.activeSelf; }
            set { modalBanner.SetActive(value); }
        }

        public async void OpenModal(ModalContent content)
        {
            // Closing first keeps the at-most-one-modal rule and clears the previous banner lock
            // before it is set again.
            CloseCurrentModal();
            uiController.BannerLock = true;
            currentModal = content;
            root.Add(currentModal.ModalTransform);
            // Waits until the PreLateUpdate point of the player loop, then forces a layout rebuild
            // so the newly added modal has its final size.
            await UniTask.Yield(PlayerLoopTiming.PreLateUpdate);
            LayoutRebuilder.ForceRebuildLayoutImmediate(currentModal.ModalTransform);
        }

        /// <summary>
        /// Удаляет текущий модал с экрана
        /// </summary>
        public void CloseCurrentModal()
        {
            // The lock is released even when no modal is open; a repeated close, as after a launch
            // that also emits Close, only does this and returns.
            uiController.BannerLock = false;

            if (currentModal == null) { return; }

            root.Remove(currentModal.ModalTransform);
            currentModal = null;
        }

        public void Clear()
        {
            root.Clear();
        }

        public void ToPrePlay()
        {
            root.Clear();
        }

        private ModalContent currentModal;
    }

    /// <summary>
    /// Shared command that the router listens to, closing any open modal on logout.
    /// </summary>
    public class ObserveLogoutHack
    {
        public ReactiveCommand logout = new ReactiveCommand();
    }
}
