/*
 * Asset grouping the three sprites that the tour badge progress button shows: download, pause and
 * deprecated.
 */
using UnityEngine;

namespace App.Presentation.BadgesComponents
{
    [CreateAssetMenu(fileName = "ProgressButtonsIconBundle", menuName = "Custom/ProgressButtonsIconBundle", order = 1)]
    public class ProgressButtonsIconBundle : ScriptableObject
    {
        public Sprite download;
        public Sprite pause;
        public Sprite deprecated;
    }
}
