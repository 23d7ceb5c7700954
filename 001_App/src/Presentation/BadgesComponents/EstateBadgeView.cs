/*
 * Estate badge whose Title, SubTitle and Preview properties read and write its serialized text and
 * image elements.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.BadgesComponents
{
    public class EstateBadgeView : BadgeView
    {
        [SerializeField]
        private TextMeshProUGUI title;
        
        [SerializeField]
        private TextMeshProUGUI subTitle;

        [SerializeField]
        private Image preview;

        public string Title
        {
            get => title.text;
            set => title.text = value;
        }
        public string SubTitle
        {
            get => subTitle.text;
            set => subTitle.text = value;
        }

        public Sprite Preview
        {
            get => preview.overrideSprite;
            // Writes overrideSprite, so null falls back to the Image's own sprite; a missing Image
            // makes the setter do nothing.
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
