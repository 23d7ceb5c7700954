/*
 * Button with a radial or linear fill used as a progress display, mapping a 0 to 100 progress to
 * the fill image's 0 to 1 amount. It also exposes an icon setter and the button's click stream.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

namespace App.Presentation
{
    public class ProgressButton : MonoBehaviour
    {
        public int Progress
        {
            // The getter truncates, so a fill of 0.555 reads back as 55.
            get => (int)(fillImage.fillAmount * 100);
            set => fillImage.fillAmount = value / 100f;
        }

        public Sprite Icon { set => icon.sprite = value; }

        public IObservable<Unit> Click => button.OnClickAsObservable();

        [SerializeField] private Button button;
        [SerializeField] private Image fillImage;
        [SerializeField] private Image icon;
    }
}
