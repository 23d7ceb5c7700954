/*
 * Shows a message by writing it into the assigned text, replacing any earlier one.
 */
using TMPro;
using UnityEngine;

namespace App.Presentation
{
    public class FrontNotification : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;

        public void Execute(string message)
        {
            text.text = message;
        }
    }
}
