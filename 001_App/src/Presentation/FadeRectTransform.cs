/*
 * Fades a CanvasGroup in or out with a coroutine and reports the start and end of each fade
 * through events. Show activates the object before fading in, and a finished hide deactivates it.
 * Duration sets the fade length in seconds; Awake sets it to 1.
 */
using System;
using System.Collections;
using UnityEngine;

namespace App.Presentation
{
    public class FadeRectTransform : MonoBehaviour, IAnimatedUiEntity
    {
        [SerializeField] private CanvasGroup cvGroup;

        /// <summary>
        /// Each event starts with an empty handler, so Invoke needs no null check.
        /// </summary>
        public event Action OnBeginShow = () => { };
        public event Action OnEndShow = () => { };
        public event Action OnBeginHide = () => { };
        public event Action OnEndHide = () => { };

        private float speed;

        /// <summary>
        /// Stored as a rate. For example, Duration 0.5 gives speed 2, so at 60 fps t grows by about
        /// 0.033 per frame and a fade takes about 30 frames.
        /// </summary>
        public float Duration { set => speed = 1f / value; }

        private void Awake()
        {
            Duration = 1f;
        }

        public virtual void Show()
        {
            OnBeginShow.Invoke();
            // Show always starts from alpha 0 and Hide from 1, so a fade interrupted halfway jumps
            // back to its start value; the interrupted fade stops, so only one writes the alpha.
            StopAllCoroutines();
            cvGroup.alpha = 0;
            // StartCoroutine cannot start on an inactive object, so activation must come first.
            gameObject.SetActive(true);
            StartCoroutine(ForShow());
        }

        public virtual void Hide()
        {
            OnBeginHide.Invoke();
            StopAllCoroutines();
            cvGroup.alpha = 1;
            StartCoroutine(ForHide());
        }

        private IEnumerator ForShow()
        {
            var t = 0f;

            while (cvGroup.alpha < 1f)
            {
                t += Time.deltaTime * speed;
                cvGroup.alpha = Mathf.Lerp(0f, 1f, t);
                yield return null;
            }

            OnEndShow.Invoke();
        }

        private IEnumerator ForHide()
        {
            var t = 0f;

            while (cvGroup.alpha > 0f)
            {
                t += Time.deltaTime * speed;
                cvGroup.alpha = Mathf.Lerp(1f, 0f, t);
                yield return null;
            }

            // OnEndHide fires after deactivation, so its listeners see the object already hidden.
            gameObject.SetActive(false);
            OnEndHide.Invoke();
        }
    }
}
