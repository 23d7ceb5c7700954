/*
 * Adds back and forward buttons and a paginator to a PageView on the same object. Button and
 * paginator clicks call ScrollToPage with a neighbouring or chosen index. PageView's index and
 * refresh events feed back into button visibility and the paginator's count and current page. The
 * handlers are attached in Start and removed in OnDestroy.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace App.Presentation.PageView
{
	[RequireComponent(typeof(PageView))]
	public class PageViewExtended : UIBehaviour
	{
		[SerializeField] private Button buttonScrollForward;
		[SerializeField] private Button buttonScrollBackward;
		[SerializeField] private Paginator paginator;
		
		/// <summary>
		/// Forwards to the PageView's data source, which can only be written from outside.
		/// </summary>
		public IPageViewDataSource dataSource
		{
			private get => pageView.dataSource;
			set => pageView.dataSource = value;
		}

		private PageView _pageView;

		private PageView pageView
		{
			get
			{
				if (_pageView != null)
					return _pageView;
				_pageView = GetComponent<PageView>();
				return _pageView;
			}
		}

		private void Awake()
		{
		}

		private void Start()
		{
			// PageView.ScrollToPage drops out-of-range targets, so clicks past either end do
			// nothing.
			buttonScrollBackward.OnClickAsObservable()
				.Subscribe((unit =>
				{
					pageView.ScrollToPage(pageView.CurrentPageIndex - 1);
				}));

			buttonScrollForward.OnClickAsObservable()
				.Subscribe((unit =>
				{
					pageView.ScrollToPage(pageView.CurrentPageIndex + 1);
				}));

			pageView.OnPageIndexChanged += UpdateState;
			pageView.OnDataRefreshed += OnPageViewDataRefreshed;
			
			// Syncs the buttons with the current index before any event arrives. This reads
			// dataSource, so the data source must be set before Start.
			UpdateState(pageView.CurrentPageIndex);
			paginator.OnSelected.Subscribe((i =>
			{
				pageView.ScrollToPage(i);
			}));
		}

		/// <summary>
		/// Перезагружает данные из источника данных. Для перезагрузки тобуется PageViewDataSource
		/// </summary>
		/// <remarks>
		/// Обратный вырозов к PageView.Refresh()
		/// </remarks>
		public void Refresh()
		{
			pageView.Refresh();
		}

		/// <summary>
		/// Очищает состояние
		/// </summary>
		/// <remarks>
		/// Обратный вырозов к PageView.Clear()
		/// </remarks>
		public void Clear()
		{
			pageView.Clear();
		}


		private void OnDestroy()
		{
			pageView.OnPageIndexChanged -= UpdateState;
			pageView.OnDataRefreshed -= OnPageViewDataRefreshed;
		}

		/// <summary>
		/// PageView raises the index change before this event, so the paginator gets its current
		/// page first and its page count second.
		/// </summary>
		private void OnPageViewDataRefreshed()
		{
			paginator.SetPagesCount(pageView.dataSource.PagesCount);
		}

		/// <summary>
		/// Обновляет состояние кнопок
		/// </summary>
		/// <param name="pageIndex"></param>
		private void UpdateState(int pageIndex)
		{
			// With 3 pages, index 0 shows only forward, index 1 shows both buttons and index 2
			// shows only back.
			buttonScrollForward.gameObject.SetActive(pageIndex < dataSource.PagesCount - 1);
			buttonScrollBackward.gameObject.SetActive(pageIndex != 0);
			paginator.SetCurrentPage(pageIndex);
		}
	}
}
