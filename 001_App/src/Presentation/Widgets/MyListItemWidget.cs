/*
 * Shows one list entry: it sets the title and key, awaits the preview texture, then wraps it in a
 * sprite and grows the image from zero to full scale. Clicks are exposed through ObserveClick.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace App.Presentation.Widgets
{
    public class MyListItemWidget : MonoBehaviour
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private TextMeshProUGUI label;
        
        public Image img;
        public int key;

        public MyListWidget.ItemData ItemData;
        private void OnEnable()
        {
            img.rectTransform.localScale = Vector3.zero;
        }
        
        public async void SetItemData(MyListWidget.ItemData data)
        {
            ItemData = data;
            img.rectTransform.localScale = Vector3.zero;
            Text = data.title;
            key = data.key;
            // The object can be destroyed during this await; the null check below uses Unity's
            // destroyed-object equality to stop early.
            var texture = await data.preview;
            var sprite = Sprite.Create(texture,
                new Rect( Vector2.zero, new Vector2( texture.width, texture.height ) ), Vector2.one*0.5f );
            if (img == null)
            {
                // AfterDestroy
                return;

            }
            img.overrideSprite = sprite;
            StartCoroutine(Lerp01());
        }

        private IEnumerator Lerp01()
        {
            float t = 0f;
            var rect = img.rectTransform;
            while (t < 1f)
            {
                // At 4 per second the scale reaches 1 after about 0.25 s, and Clamp01 caps the
                // last overshooting step.
                t += Time.deltaTime * 4;
                rect.localScale = Vector3.one * Mathf.Clamp01(t);
                yield return null;
            }
        }
        
        public string Text
        {
            get => label.text;
            set => label.text = value;
        }
        public IObservable<Unit> ObserveClick()
        {
            return button.OnClickAsObservable();
        }
    }
}
