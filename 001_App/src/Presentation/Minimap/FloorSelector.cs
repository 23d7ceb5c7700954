/*
 * Shows a vertical list of floor items, one for each dictionary entry, and reports the clicked
 * floor's key through DidSelect. Each SetFloors call first destroys the previous items. Fewer than
 * two floors hides the whole selector, so an empty dictionary or a single floor shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace App.Presentation.Minimap
{
	public class FloorSelector : UIBehaviour
	{
		[SerializeField] private VerticalLayoutGroup layout;
		[SerializeField] private ObservablePointerClickTrigger itemPrefab;

		private const int MinFloorCountForActive = 2;

		private readonly Subject<int> didSelect = new Subject<int>();
		private readonly List<ObservablePointerClickTrigger> items = new List<ObservablePointerClickTrigger>();

		public IObservable<int> DidSelect => didSelect;
		
		public void SetFloors(Dictionary<int, string> floors)
		{
			Clear();

			if (floors.Count < MinFloorCountForActive)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);

			// The highest key comes first, so floors 0, 1 and 2 are laid out in the order 2, 1, 0.
			var orderedFloors = from entry in floors
				orderby entry.Key descending // отсортируем по убыванию ключа (this.key)
				select entry;

			foreach (var floor in orderedFloors)
			{
				var item = Instantiate(itemPrefab, layout.transform, worldPositionStays: false);
				item.GetComponentInChildren<TextMeshProUGUI>(true).text = floor.Value;
				items.Add(item);

				// Each handler captures the key of its own floor.
				var key = floor.Key;
				item.OnPointerClickAsObservable()
					.Subscribe((_ =>
					{
						didSelect.OnNext(key);
					}))
					.AddTo(item);
			}
		}

		/// <summary>
		/// Destroying an item also disposes its click subscription, which was attached with AddTo.
		/// </summary>
		public void Clear()
		{
			foreach (var item in items)
			{
				Destroy(item.gameObject);
			}

			items.Clear();
		}
	}
}
