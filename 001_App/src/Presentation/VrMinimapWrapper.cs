using App.Presentation.Minimap.Input;
using UniRx;
using UnityEngine;

namespace App.Presentation
{
    /// <summary>
    /// The headset's minimap, shown on the hand that holds grip: pointer clicks on it go to the data
    /// source, and it opens large.
    /// </summary>
    public class VrMinimapWrapper : MinimapWrapper
    {
        [SerializeField] private RaycastInput raycastInput;
        [SerializeField] private RectTransform panel;
        private System.IDisposable pointerClick;

        private void Start()
        {
            DataSource.Where(source => source != null).Subscribe(source =>
            {
                // A new source takes the pointer clicks over from the earlier one.
                pointerClick?.Dispose();
                pointerClick = raycastInput.Click.Subscribe(v2 => source.Click.Execute(v2)).AddTo(this);
                Expand.Execute();
            });
        }

        /// <summary>
        /// The panel hangs below the hand and to its right, for the left hand.
        /// </summary>
        public void BottomRightAlign() => panel.pivot = new Vector2(0f, 1f);

        /// <summary>
        /// The panel hangs below the hand and to its left, for the right hand.
        /// </summary>
        public void BottomLeftAlign() => panel.pivot = new Vector2(1f, 1f);
    }
}
