/*
 * Positions a hint label and the line leading to it.
 */
using TMPro;
using UnityEngine;

namespace App.Gateways.VrStuff
{
    public class TextHint : MonoBehaviour
    {
        [SerializeField] LineRenderer legRenderer;
        [SerializeField] TextMeshProUGUI text;
        [SerializeField] private GameObject textPanel;

        public string Text
        {
            set => text.text = value;
        }

        public Vector3 Offset
        {
            // The line ends at 70% of the offset, short of the panel: an offset of (0, 0.1, 0)
            // ends it at (0, 0.07, 0).
            set
            {
                legRenderer.positionCount = 2;
                legRenderer.SetPosition(0, Vector3.zero);
                legRenderer.SetPosition(1, value * 0.7f);
                textPanel.transform.localPosition = value;
            }
        }
    }
}
