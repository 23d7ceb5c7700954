/*
 * Badge view exposing the tour title text and preview image as properties. Preview writes
 * overrideSprite, which replaces the displayed sprite without touching the image's own sprite.
 * Setting Preview does nothing when no image is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.BadgesComponents
{
    /// <summary>
    /// Бейдж с тур-бейджем
    /// </summary>
    public class TourBadgeView : BadgeView
    {
        [SerializeField]
        private TextMeshProUGUI title;

        [SerializeField]
        private Image preview;
        
        public string Title
        {
            get => title.text;
            set => title.text = value;
        }

        public Sprite Preview
        {
            get => preview.overrideSprite;
            set
            {
                if (preview != null)
                {
                    preview.overrideSprite = value;
                }
            }
        }
    }
}
