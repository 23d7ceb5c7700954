/*
 * Supplies the page count, builds the page at an index and takes pages back through Free.
 */
using UnityEngine;

namespace App.Presentation.PageView
{
	public interface IPageViewDataSource
	{
		int PagesCount { get; }
		RectTransform MakePage(int index);
		void Free(RectTransform page);
	}
}
