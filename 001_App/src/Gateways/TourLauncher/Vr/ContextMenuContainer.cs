/*
 * Shows a shared minimap menu on whichever controller's grip is held during play. Gripping
 * attaches the menu to that hand and aligns it to the opposite corner, and releasing hides it.
 * Both hands share one wrapper, so gripping the second hand moves the menu and releasing either
 * grip hides it.
 */
using App.Presentation;
using UniRx;
using UnityEngine;
using Zenject;

namespace App.Gateways.TourLauncher.Vr
{
    public class ContextMenuContainer : MonoBehaviour
    {
        [SerializeField]
        private Attacher contextMenuAttacher;
        [SerializeField]
        private VrMinimapWrapper wrapper;
        [SerializeField]
        private VrStuff.VrController left;
        [SerializeField]
        private VrStuff.VrController right;

        [Inject]
        private UltimateUiController ultimateUiController;

        private void Start()
        {
            // The state check runs for each event, so a release outside Play is dropped as well;
            // the ToLobby subscription below hides the menu in that case.
            left.Grip.Where(_ => ultimateUiController.StateIs(UltimateUiController.State.Play))
                .Subscribe(isDown =>
                {
                    if (isDown)
                    {
                        contextMenuAttacher.AttachTo(left.transform);
                        // The left hand aligns the menu bottom right, while the right-hand branch
                        // uses bottom left.
                        wrapper.BottomRightAlign();
                        wrapper.gameObject.SetActive(true);
                    }
                    else
                    {
                        wrapper.gameObject.SetActive(false);
                    }
                });

            right.Grip.Where(_ => ultimateUiController.StateIs(UltimateUiController.State.Play))
                .Subscribe(isDown =>
                {
                    if (isDown)
                    {
                        contextMenuAttacher.AttachTo(right.transform);
                        wrapper.BottomLeftAlign();
                        wrapper.gameObject.SetActive(true);
                    }
                    else
                    {
                        wrapper.gameObject.SetActive(false);
                    }
                });

            ultimateUiController.state.Where(x => x == UltimateUiController.State.ToLobby).Subscribe(
                state =>
                {
                    wrapper.gameObject.SetActive(false);
                });
        }
    }
}
