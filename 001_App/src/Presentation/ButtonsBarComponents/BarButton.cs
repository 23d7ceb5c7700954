/*
 * Builds a clickable bar button from a prefab, giving it a sprite and a callback for clicks.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.ButtonsBarComponents
{
	public static class BarButton
	{
		public static GameObject Create(GameObject prefab, Sprite sprite, Action action)
		{
			var imageObj = UnityEngine.Object.Instantiate(prefab);

			imageObj.GetComponent<Image>().sprite = sprite;
			
			// AddTo disposes the click subscription when the created object is destroyed.
			imageObj.GetComponent<Button>()
				.OnClickAsObservable()
				.Subscribe((unit => { action.Invoke(); }))
				.AddTo(imageObj);
			
			return imageObj;
		}
	}
}
