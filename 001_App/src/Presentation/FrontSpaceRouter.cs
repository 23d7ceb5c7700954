/*
 * Switches the TV and VR spaces together between a spinner page and nothing, through the page
 * containers found on their root objects. Initialize must run before any other member, because it
 * looks those containers up.
 */
using UnityEngine;
using Zenject;

namespace App.Presentation
{
    public class FrontSpaceRouter : MonoBehaviour, IInitializable
    {
        [SerializeField] private GameObject tvRoot;
        [SerializeField] private GameObject vrRoot;
        private IContainer<RectTransform> tvContainer;
        private IContainer<RectTransform> vrContainer;

        [SerializeField] private GameObject lockPanel;

        [SerializeField] public RectTransform tvSpinnerPage;
        [SerializeField] public RectTransform vrSpinnerPage;

        public void Initialize()
        {
            Debug.Log("FrontSpaceRouter :: Initialize");

            // GetComponent returns null when a root has no such container, and later calls on that
            // container then throw.
            tvContainer = tvRoot.GetComponent<IContainer<RectTransform>>();
            vrContainer = vrRoot.GetComponent<IContainer<RectTransform>>();
        }

        public void ToSpinner()
        {
            Debug.Log("FrontSpaceRouter :: ToSpinner");
            tvContainer.Replace(tvSpinnerPage);
            vrContainer.Replace(vrSpinnerPage);
        }

        public void ToEmpty()
        {
            tvContainer.Clear();
            vrContainer.Clear();
        }

        public bool BannerLock
        {
            set
            {
                // The cast throws if lockPanel's transform is not a RectTransform. Add and Remove
                // go to whatever container vrRoot carries.
                if (value) vrContainer.Add((RectTransform) lockPanel.transform);
                else vrContainer.Remove((RectTransform) lockPanel.transform);
            }
        }
    }
}
