using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation
{
    /// <summary>
    /// Shows one pin per page as children of this transform, reusing pins and creating them only
    /// when more are needed. Only the first count pins are kept active, and none when there are
    /// fewer than two pages. Pressing a pin emits its sibling index through OnSelected.
    /// SetCurrentPage recolours one pin's first child and resets the previously highlighted one to
    /// white.
    /// </summary>
    public class Paginator : MonoBehaviour
    {
        private readonly ISubject<int> onSelected = new Subject<int>();
        public IObservable<int> OnSelected => onSelected;

        [SerializeField] private Color HighlightedPinColor;
        [SerializeField] private GameObject pinPrefab;
        private int PagesCount;

        private Image linkToImage;

        public void SetCurrentPage(int index)
        {
            // With one page or none the pins are hidden, so no highlight is applied. Otherwise the
            // index must be a valid child position.
            if (PagesCount <= 1) { return; }


            if (linkToImage != null) { linkToImage.color = Color.white; }

            var current = transform.GetChild(index).GetChild(0);
            linkToImage = current.GetComponent<Image>();
            linkToImage.color = HighlightedPinColor;
        }

        public void SetPagesCount(int count)
        {
            // Negative counts are clamped to zero. Zero or one page hides every pin instead of
            // showing a single pin.
            PagesCount = Mathf.Max(0, count);

            if (PagesCount <= 1)
            {
                HideAllPins();
                return;
            }

            SetPins(count);
        }

        private void HideAllPins()
        {
            foreach (Transform pin in transform) { pin.gameObject.SetActive(false); }
        }

        private static void ActiveChildsCount(Transform transform, out int active, out int any)
        {
            active = 0;
            any = 0;

            foreach (Transform child in transform)
            {
                any++;
                if (child.gameObject.activeSelf) { active++; }
            }
        }

        private void SetPins(int count)
        {
            ActiveChildsCount(transform, out int activeChilds, out int anyChilds);
            // Creation only adds the pins missing from the total child count. Inactive pins left
            // from an earlier, larger count are reused.
            int createCount = count - anyChilds;

            //create
            if (createCount > 0)
            {
                for (int i = 0; i < createCount; i++)
                {
                    GameObject go = Instantiate(pinPrefab, transform);
                    go.name = $"PaginatorPin {i}";

                    // The sibling index is read at press time, so the emitted value is the pin's
                    // position among the children.
                    go.GetComponent<ObservablePointerDownTrigger>().OnPointerDownAsObservable()
                        .Select((_) => go.transform.GetSiblingIndex()).Subscribe(onSelected);
                }
            }

            //enable / disable
            int toNext = count - activeChilds;
            //disable
            if (toNext < 0)
            {
                for (int i = activeChilds + toNext; i < activeChilds; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
            }
            else
            {
                for (int i = activeChilds; i < activeChilds + toNext; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
            }
        }
    }
}
