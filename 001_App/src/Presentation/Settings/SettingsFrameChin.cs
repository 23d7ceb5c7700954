/*
 * Shows the current login state in the settings frame and turns its single button into either
 * logout or login. On each enable the state is read again from the auth service. A logout click
 * awaits the logout use case, fires the logout notification, then reads the state again so the
 * button becomes login. A login click only opens the auth modal; the state next refreshes on the
 * following enable.
 */
using System;
using Domain.Contracts;
using Domain.Entities;
using Domain.UseCases.Authorization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace App.Presentation.Settings
{
    public class SettingsFrameChin : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI btnText;
        public Button btn;

        [Inject]
        private IAuthService authService;

        [Inject]
        private LoginUseCase loginUseCase;

        [Inject]
        private LogoutUseCase logoutUseCase;

        [Inject]
        private MonitorSpaceRouter monitorSpaceRouter;

        [Inject]
        private ObserveLogoutHack observeLogoutHack;

        /// <summary>
        /// Click stream created once in Awake and reused for each one-shot subscription.
        /// </summary>
        private IObservable<Unit> click;
        private IDisposable clickSubscription;

        void Awake()
        {
            click = btn.OnClickAsObservable();
        }

        void OnEnable()
        {
            UpdateState();
        }

        /// <summary>
        /// Each call replaces the one-shot click subscription, so one click does either the logout
        /// or the login.
        /// </summary>
        private void UpdateState()
        {
            // Disposing first keeps at most one handler attached when UpdateState runs again on
            // enable or after logout.
            clickSubscription?.Dispose();
            if (authService.HasAuth)
            {
                title.text = Localization.Localized(R.SettingFrameLoggedInAs_f, authService.Credentials);
                btnText.text = Localization.Localized(R.SettingFrameLogout);
                clickSubscription = click.Take(1).Subscribe(async unit =>
                {
                    await logoutUseCase.ExecuteAsync();
                    observeLogoutHack.logout.Execute();
                    UpdateState();
                });
            }
            else
            {
                title.text = Localization.Localized(R.SettingFrameNotLogged);
                btnText.text = Localization.Localized(R.SettingFrameLogin);
                clickSubscription = click.Take(1).Subscribe(unit =>
                {
                    monitorSpaceRouter.OpenAuthModal();
                });
            }
        }
    }
}
