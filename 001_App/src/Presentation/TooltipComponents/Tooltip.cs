/*
 * Shows the tooltip view while the pointer is inside the trigger area and hides it on exit; Text
 * is forwarded to the view.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace App.Presentation.TooltipComponents
{
    public class Tooltip : MonoBehaviour
    {
        [SerializeField]
        private ObservablePointerEnterTrigger enter;
        [SerializeField]
        private ObservablePointerExitTrigger exit;
        [SerializeField] 
        private TooltipView view;

        private void Start()
        {
            enter.OnPointerEnterAsObservable().Subscribe(x => { view.gameObject.SetActive(true); });
            
            exit.OnPointerExitAsObservable().Subscribe(x => { view.gameObject.SetActive(false); });

        }

        public string Text
        {
            set => view.Text = value;
        }
    }
}
