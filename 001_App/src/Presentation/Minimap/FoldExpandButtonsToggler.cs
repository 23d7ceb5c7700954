/*
 * Keeps one of the fold and expand buttons visible, following the wrapper's Fold and Expand
 * events. Enabling the object resets the view so only expand is shown.
 */
using UniRx;
using UnityEngine;

namespace App.Presentation.Minimap
{
    public class FoldExpandButtonsToggler : MonoBehaviour
    {
        [SerializeField] private MinimapWrapper wrapper;
        [SerializeField] private GameObject fold;
        [SerializeField] private GameObject expand;

        void Start()
        {
            // After folding, only the expand button is shown.
            wrapper.Fold.Subscribe((x => {
                fold.SetActive(false);
                expand.SetActive(true);
            }));
            
            wrapper.Expand.Subscribe((x => {
                fold.SetActive(true);
                expand.SetActive(false);
            }));
        }

        private void OnEnable()
        {
            fold.SetActive(false);
            expand.SetActive(true);
        }
    }
}
