/*
 * Carries a toast's content, type and duration; Show passes it to ToastManager.
 */
using System;
using UnityEngine;

namespace App.Presentation.ToastComponent
{
    /// <summary>
    /// DTO для передачи данных во ViewModel
    /// </summary>
    public class Toast
    {
        public Sprite icon;
        public string text;
        public string buttonText;
        /// <summary>
        /// Receives the view's hide method, so the button handler decides whether and when the
        /// toast closes.
        /// </summary>
        public Action<Action> buttonAction;
        /// <summary>
        /// Left unset, this is INFO, the enum's first value; ErrorToast sets ERROR.
        /// </summary>
        public Type type;

        public const float Short = 2f;
        public const float Long = 5f;
        public float durationInSeconds = Short;

        public void Show()
        {
            ToastManager.Instance.Show(this, durationInSeconds);
        }

        public static Toast ErrorToast(string text, float durationInSec = Short)
        {
            return new Toast
            {
                text = text,
                type = Type.ERROR,
                durationInSeconds = durationInSec
            };
        }

        public enum Type
        {
            INFO,
            ERROR
        }
    }
}
