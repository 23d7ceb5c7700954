/*
 * Write-only text that sets the shown TextMeshPro label.
 */
using TMPro;
using UnityEngine;

namespace App.Presentation.TooltipComponents
{
    public class TooltipView : MonoBehaviour
    {
        [SerializeField] 
        private TextMeshProUGUI text;

        public string Text
        {
            set => text.text = value;
        }
    }
}
