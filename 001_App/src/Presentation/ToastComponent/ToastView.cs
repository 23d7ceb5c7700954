using System;
using System.Threading;
using Core.Utils;
using TMPro;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.ToastComponent
{
    [RequireComponent(typeof(CanvasGroup), typeof(Image))]
    public class ToastView : SortableComponent
    {
        [Header("Nested components")]
        [SerializeField] private Image image;

        [SerializeField] private GameObject imageContainer;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private GameObject buttonContainer;
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI buttonTitle;
        [SerializeField] private Image background;
        [SerializeField] private CanvasGroup canvasGroup;

        [Space(16)]
        [SerializeField] private Material toastBackgroundMaterialReference;

        [Header("Colors")]
        [SerializeField] private Color infoColor;
        [SerializeField] private Color errorColor;

        public event Action onHide;
        /// <summary>
        /// One source for the view's whole lifetime; once it is cancelled after hiding, any pending
        /// fade or wait ends.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        private const float FadeDuration = .3f;

        private void Awake()
        {
            // Создаём копию материала, чтобы избежать конфликта с другими тостами в массиве
            background.material = new Material(toastBackgroundMaterialReference);
        }

        private void OnDestroy()
        {
            Destroy(background.material);
        }

        /// <summary>
        /// Присваиваем данные из DTO
        /// </summary>
        public void Set(Toast toast)
        {
            // Starts fully transparent so Show can fade it in.
            canvasGroup.alpha = 0;

            // Заполняем или также деактивируем изображение, если оно не задано
            imageContainer.SetActive(SetValueOrDisable(image, toast.icon, (obj, val) => obj.sprite = val));

            // Также заполняем или отключаем текст, если он не задан
            SetValueOrDisable(text, toast.text, (obj, val) => obj.text = val);

            // И область с кнопкой тоже дизейблим/активируем
            buttonContainer.SetActive(SetValueOrDisable(buttonTitle, toast.buttonText, (obj, val) => obj.text = val));

            // А вот и кнопка
            SetValueOrDisable(button, toast.buttonAction, (obj, val) =>
            {
                obj.OnClickAsObservable()
                    .Take(1)
                    .Subscribe(unit => { toast.buttonAction(Hide); });
            });

            // Цвет фона в зависимости от типа тоста
            switch (toast.type)
            {
                case Toast.Type.INFO:
                    background.color = infoColor;
                    break;
                case Toast.Type.ERROR:
                    background.color = errorColor;
                    break;
                // Any type other than INFO or ERROR throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public async void Show(float durationInSec)
        {
            // Example: with a duration of 2 the wait after the fade is 1.7 seconds; with 0.2 the
            // duration becomes the fade's, the wait is 0, and the hide starts straight after the
            // fade-in.
            if (durationInSec < FadeDuration) durationInSec = FadeDuration;

            try
            {
                // Постепенно увеличиваем alpha до 1
                await Tween.DoInOutCubicFloat(val => canvasGroup.alpha = val, 0, 1, FadeDuration, cts.Token);

                // Ждём
                await UniTask.Delay(TimeSpan.FromSeconds(durationInSec - FadeDuration), cancellationToken: cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            Hide();
        }

        /// <summary>
        /// Can also be reached from the button while Show is still waiting; onHide fires once the
        /// fade-out has finished.
        /// </summary>
        public async void Hide()
        {
            try
            {
                // Постепенно уменьшаем alpha до 0
                await Tween.DoInOutCubicFloat(val => canvasGroup.alpha = val, 1, 0, FadeDuration, cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            onHide?.Invoke();
            cts.Cancel();
        }

        /// <summary>
        /// Чтобы сократить код выше
        /// </summary>
        private static bool SetValueOrDisable<T, TR>(T target, TR value, Action<T, TR> setter)
            where T : MonoBehaviour
        {
            // A null icon, text or action turns off its target and returns false, so the caller
            // can hide the container too.
            if (value == null)
            {
                target.gameObject.SetActive(false);
                return false;
            }

            target.gameObject.SetActive(true);
            setter(target, value);
            return true;
        }
    }
}
