/*
 * Builds a bar button from a prefab and adds this component to it. Clicks are exposed as OnToggle,
 * and the image switches between two sprites as the boolean property changes. The sprite
 * subscription, and the property itself when it is disposable, end when the instance is destroyed.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.ButtonsBarComponents
{
    public class BarToggle : MonoBehaviour
    {
        private readonly Sprite spriteTrue;
        private readonly Sprite spriteFalse;
        public IObservable<Unit> OnToggle;

        public static BarToggle Create(GameObject prefab,
            IReadOnlyReactiveProperty<bool> prop,
            Sprite spriteTrue,
            Sprite spriteFalse)
        {
            var go = Instantiate(prefab);
            var toggle = go.AddComponent<BarToggle>();

            var button = go.GetComponent<Button>();
            var image = go.GetComponent<Image>();

            toggle.OnToggle = button.OnClickAsObservable();
            
            prop.Subscribe(value =>
            {
                // Without an Image the property is still subscribed, but no sprite changes.
                if (image == null) 
                    return;

                image.sprite = value ? spriteTrue : spriteFalse;
            }).AddTo(go);
            // The property was made for this toggle, so its polling ends with the toggle too.
            (prop as IDisposable)?.AddTo(go);

            return toggle;
        }
    }
}
