/*
 * Header above the badge grid: Title writes the text label, and Click streams presses of the
 * button area.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.BadgesComponents
{
    public class BadgesGridHeader : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI title;

        [SerializeField]
        private Button clickableArea;

        public string Title
        {
            set => title.text = value;
        }

        public IObservable<Unit> Click => clickableArea.OnClickAsObservable();
    }
}
