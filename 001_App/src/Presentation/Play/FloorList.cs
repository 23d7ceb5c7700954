/*
 * Builds one button for each floor, labelled with "Floor " and the floor's key, and reports the
 * clicked key through ClickOnFloor. Set rebuilds the list from scratch through Clear, which
 * disposes the click subscriptions and destroys the buttons.
 */
using System;
using System.Collections.Generic;
using Core.Utils.TourMetaDataDeserializing;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.Play
{
	public class FloorList : MonoBehaviour
	{
		public GameObject prefab;
		public List<GameObject> objects;

		public CompositeDisposable Subs = new CompositeDisposable();

		public IObservable<int> ClickOnFloor => clickOnFloor;
		public Subject<int> clickOnFloor = new Subject<int>();

		public void Set(IDictionary<int, Floor> data)
		{
			Clear();

			foreach (var floor in data)
			{
				var floorWidgetObj = Instantiate(prefab, transform);

				floorWidgetObj.GetComponent<Button>()
					.OnClickAsObservable()
					.Subscribe((unit => { clickOnFloor.OnNext(floor.Key); })).AddTo(Subs);

				floorWidgetObj.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Floor " + floor.Key;
				
				objects.Add(floorWidgetObj);
			}
		}

		public void Clear()
		{
			// Clear disposes the subscriptions but leaves the CompositeDisposable usable for the
			// next Set.
			Subs.Clear();
			foreach (var o in objects)
			{
				Destroy(o);
			}

			objects.Clear();
		}
	}
}
