using System;
using UnityEngine;

namespace App.Presentation.ToastComponent
{
    /// <summary>
    /// Создание View
    /// </summary>
    public class ToastController : MonoBehaviour
    {
        [SerializeField] private ToastView toastPrefab;
        [SerializeField] private VerticalSorter toastSorter;

        /// <summary>
        /// Each call makes its own view; the handler removes it from the sorter and destroys it
        /// after it hides.
        /// </summary>
        public void Show(Toast toast, float durationInSec)
        {
            // Создаём View
            var view = Instantiate(toastPrefab, toastSorter.transform);
            view.Set(toast);
            view.Show(durationInSec);

            // Кидаем в массив
            toastSorter.Add(view);

            // Инициализируем действия после скрытия View
            Action handler = null;
            // The handler removes itself from onHide, so it runs only once for this view.
            handler = () =>
            {
                // Вытягиваем из массива
                toastSorter.Remove(view);

                // Отписываемся от обработки события
                view.onHide -= handler;

                // Удаляем View
                Destroy(view.gameObject);
            };

            // Подписываемся, чтобы предыдущее сработало
            view.onHide += handler;
        }
    }
}
