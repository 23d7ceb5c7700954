/*
 * Modal frame with a title and a close button. Clicking close executes the Close command, and
 * listeners decide what happens next.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.ModalComponent
{
	public class Modal : MonoBehaviour
	{
		public ReactiveCommand Close { get; } = new ReactiveCommand();
		[SerializeField] private Button closeButton;
		[SerializeField] private TextMeshProUGUI title;

		public void SetTitle(string value)
		{
			title.text = value;
		}
		
		private void Awake()
		{
			closeButton.OnClickAsObservable()
				.Subscribe((unit => { Close.Execute(); }));
		}
	}
}
