/*
 * Adds arrow-key and scroll-wheel paging to a PageView. ScrollToPage ignores steps that go out of
 * range.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace App.Presentation.PageView
{
	public class PageViewExtendedExtraControls : MonoBehaviour, IScrollHandler
	{
		[SerializeField] private PageView pageView;
		
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				pageView.ScrollToPage(pageView.CurrentPageIndex + 1);
			}

			else if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				pageView.ScrollToPage(pageView.CurrentPageIndex - 1);
			}
		}


		public void OnScroll(PointerEventData eventData)
		{
			// Scrolling up with a positive y goes back a page, and scrolling down goes forward.
			// Deltas smaller than one notch are ignored.
			if (eventData.scrollDelta.y >= 1f)
			{
				pageView.ScrollToPage(pageView.CurrentPageIndex - 1);
			}
			if (eventData.scrollDelta.y <= -1f)
			{
				pageView.ScrollToPage(pageView.CurrentPageIndex + 1);
			}
		}
	}
}
