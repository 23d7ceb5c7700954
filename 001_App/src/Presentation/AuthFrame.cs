/*
 * Login modal content. On submit it passes the typed login and password to the login use case and
 * raises Success when that finishes. On failure it shows an error text chosen by exception type.
 * The modal's own close is forwarded through Close, and the forgot-password button opens the
 * recovery page in a browser.
 */
using System;
using App.Presentation.ModalComponent;
using UniRx.Async;
using Domain.Entities;
using Domain.UseCases.Api.Server;
using Domain.UseCases.Authorization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace App.Presentation
{
    public class AuthFrame : ModalContent
    {
        private const string PasswordRecoverUrl = "https://accounts.example/users/remind/";

        [SerializeField] private TMP_InputField loginField;
        [SerializeField] private TMP_InputField passwordField;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button ForgetPassword;
        [SerializeField] private TextMeshProUGUI errorMessage;

        public ReactiveCommand Success = new ReactiveCommand();
        public ReactiveCommand Close = new ReactiveCommand();

        [Inject] private LoginUseCase loginUseCase;

        private void OnEnable()
        {
            // Clearing on each enable stops an error from an earlier attempt from showing when the
            // form opens again.
            errorMessage.text = string.Empty;
        }

        private void Start()
        {
            modal.Close.Subscribe(unit => Close.Execute());
            modal.SetTitle(Localization.Localized(R.AuthSignIn));

            // The async lambda runs as fire-and-forget for each click, so a click made while an
            // attempt is still awaiting starts a second attempt.
            submitButton.OnClickAsObservable().Subscribe(async unit =>
            {
                try
                {
                    var login = loginField.text;
                    var password = passwordField.text;
                    await loginUseCase.ExecuteAsync(new LoginUseCase.LoginRequest(login, password, true));
                    Debug.Log("Успех в авторизации");
                    Success.Execute();
                }
                catch (NetworkException)
                {
                    // A network failure shows the no-connection text rather than the exception's
                    // own message.
                    errorMessage.text = Localization.Localized(R.NoInternetConnectionMessage);
                }
                catch (VelvovexErrorException e)
                {
                    errorMessage.text = e.FirstMessage;
                }
                catch (MessageException e)
                {
                    errorMessage.text = e.Message;
                }
                catch (Exception e)
                {
                    // Any exception not matched above lands here and is formatted into the
                    // unknown-error message.
                    errorMessage.text = Localization.Localized(R.UnknownExceptionMessage_f, e);
                }
            }).AddTo(this);

            // Unlike the submit subscription, this one is not tied to the component with AddTo.
            ForgetPassword.OnClickAsObservable().Subscribe(unit => Application.OpenURL(PasswordRecoverUrl));
        }
    }
}
