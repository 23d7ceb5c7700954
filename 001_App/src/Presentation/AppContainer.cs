/*
 * Shows one RectTransform at a time. Replace deactivates the page shown before and activates the
 * new one. Clear deactivates the current page and leaves nothing current. Add and Remove throw.
 */
using System;
using UnityEngine;

namespace App.Presentation
{
    public class AppContainer : MonoBehaviour, IContainer<RectTransform>
    {
        private RectTransform previous;
        private RectTransform current;

        public void Replace(RectTransform rect)
        {
            // previous only records the last page hidden; nothing here reads it back.
            previous = current;
            previous?.gameObject.SetActive(false);
            rect.gameObject.SetActive(true);
            current = rect;
        }

        public void Add(RectTransform co)
        {
            throw new NotSupportedException();
        }

        public void Remove(RectTransform co)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            previous = current;
            previous?.gameObject.SetActive(false);
            current = null;
        }
    }
}
