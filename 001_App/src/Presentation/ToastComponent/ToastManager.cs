/*
 * Exposes a lazily found scene instance through which every configured ToastController displays
 * the same toast.
 */
namespace App.Presentation.ToastComponent
{
    /// <summary>
    /// Точка входа в работу системы
    /// </summary>
    public class ToastManager : UnityEngine.MonoBehaviour
    {
        private static ToastManager instance;

        public static ToastManager Instance
        {
            get
            {
                // The lookup runs again on each access while none is found, and also after the
                // found one is destroyed, because Unity's null check is then true.
                if (instance == null) instance = FindObjectOfType<ToastManager>();

                return instance;
            }
        }

        [UnityEngine.SerializeField] private ToastController[] toasts;

        public void Show(Toast toast, float durationInSec)
        {
            for (var i = 0; i < toasts.Length; i++) toasts[i].Show(toast, durationInSec);
        }
    }
}
