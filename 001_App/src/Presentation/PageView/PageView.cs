/*
 * Horizontally paged scroll view fed by an IPageViewDataSource. Refresh returns the old pages to
 * the source, makes a page for each index under the layout content and snaps to page 0.
 * ScrollToPage sets a target x offset, and Update eases toward it each frame until it is within
 * 0.01. Pages sit at fixed offsets of 1032 units per index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.PageView
{
	[RequireComponent(typeof(ScrollRect))]
	public class PageView : MonoBehaviour
	{
		[SerializeField] private float interpolationValue;

		[SerializeField] private ScrollRect scrollRect;

		/// <summary>
		/// Индекс текущей станицы; -1, no page, until Refresh makes pages.
		/// </summary>
		public int CurrentPageIndex { get; private set; } = -1;

		/// <summary>
		/// Raised on each accepted ScrollToPage, including the snaps done by Refresh and OnEnable.
		/// </summary>
		public event Action<int> OnPageIndexChanged;
		public event Action OnDataRefreshed;

		private HorizontalLayoutGroup _content;

		public IPageViewDataSource dataSource;

		private HorizontalLayoutGroup Content
		{
			get
			{
				if (_content != null)
					return _content;
				_content = scrollRect.content.GetComponent<HorizontalLayoutGroup>();
				return _content;
			}
		}

		/// <summary>
		/// Количество станиц
		/// </summary>
		public int PagesCount => dataSource.PagesCount;

		private readonly List<RectTransform> madePages = new List<RectTransform>();

		/// <summary>
		/// Очищает состояние
		/// </summary>
		public void Clear()
		{
			CurrentPageIndex = -1;
		}

		/// <summary>
		/// Перезагружает данные из источника данных. Для перезагрузки тобуется PageViewDataSource
		/// </summary>
		[ContextMenu("Refresh")]
		public void Refresh()
		{
			// Each page made by the last Refresh goes back to the data source before new pages are
			// made.
			foreach (var page in madePages)
			{
				dataSource.Free(page);
			}

			madePages.Clear();
			Clear();

			if (dataSource == null)
			{
				return;
			}

			// With no pages, CurrentPageIndex stays -1 and listeners still receive
			// OnDataRefreshed.
			if (dataSource.PagesCount < 1)
			{
				OnDataRefreshed?.Invoke();
				return;
			}

			// ToArray forces the lazy Select, so every page is made and parented right away.
			var pages = Enumerable.Range(0, dataSource.PagesCount)
				.Select((index) =>
				{
					var pageTransform = dataSource.MakePage(index);
					madePages.Add(pageTransform);
					pageTransform.SetParent(Content.transform, worldPositionStays: false);
					return pageTransform;
				})
				.ToArray();

			CurrentPageIndex = 0;

			// Dragging is enabled only when there is more than one page.
			scrollRect.horizontal = dataSource.PagesCount > 1;
			ScrollToPageImmediately(CurrentPageIndex);

			OnDataRefreshed?.Invoke();
		}

		/// <summary>
		/// Возвращает значение для якоря в зависимости от индекса страницы
		/// </summary>
		/// <remarks>
		/// 1016, 16 - константы
		/// </remarks>
		private static float GetAnchor(int pageId)
		{
			// Example: page 2 sits at 2*1016 + 2*16 = 2064, and ScrollToPage negates this to move
			// the content left.
			return pageId * 1016 + 16 * pageId;
		}


		/// <summary>
		/// With index -1, ScrollToPage does nothing and the content snaps to the last stored
		/// anchor.
		/// </summary>
		private void OnEnable()
		{
			ScrollToPageImmediately(CurrentPageIndex);
		}

		private float currentAnchor;
		private float dragDeltaTime;
		private float dragDeltaPosX;
		bool IsShifting;

		private void Update()
		{
			if (!IsShifting)
				return;

			var pos = scrollRect.content.anchoredPosition;
			var delta = Mathf.Abs(pos.x - currentAnchor);
			if (delta < 0.01f)
			{
				IsShifting = false;
				return;
			}

			// Each frame moves a fixed fraction of the remaining gap. With interpolationValue 0.2,
			// a 1000-unit gap shrinks to 800, then to 640.
			pos.x = Mathf.LerpUnclamped(pos.x, currentAnchor, interpolationValue);
			scrollRect.content.anchoredPosition = pos;
		}

		/// <summary>
		/// Out-of-range indexes still snap the content to the last stored anchor and stop any
		/// easing.
		/// </summary>
		public void ScrollToPageImmediately(int pageIndex)
		{
			ScrollToPage(pageIndex);
			var content = scrollRect.content;
			var p = content.anchoredPosition;
			p.x = currentAnchor;
			content.anchoredPosition = p;
			IsShifting = false;
		}

		/// <summary>
		/// Отоброжает страницу в ScrollView
		/// </summary>
		public void ScrollToPage(int pageIndex)
		{
			// Out-of-range requests are ignored, so the index does not change and no event is
			// raised.
			if (IsIndexOutOfRange(pageIndex))
				return;

			IsShifting = true;
			CurrentPageIndex = pageIndex;
			currentAnchor = -GetAnchor(CurrentPageIndex);
			OnPageIndexChanged?.Invoke(CurrentPageIndex);
		}

		/// <summary>
		/// Проверяет индекс на соответствие данным
		/// </summary>
		private bool IsIndexOutOfRange(int index)
		{
			// Reads PagesCount through dataSource, so a data source must be set.
			return index < 0 || index > PagesCount - 1;
		}
	}
}
