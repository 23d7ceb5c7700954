/*
 * Footer bar of the VR minimap, holding a caption and a home button that asks the UI controller to
 * return to the lobby.
 */
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace App.Presentation.Minimap
{
	public class VrMinimapChin : MonoBehaviour
	{
		[SerializeField] private Button homeButton;
		[SerializeField] private TextMeshProUGUI caption;

		public string Caption
		{
			set => caption.text = value;
		}
		
		[Inject] private UltimateUiController ultimateUiController;
		
		private void Awake()
		{
			homeButton.OnClickAsObservable()
				.Subscribe((unit => { ultimateUiController.IntentToLobby(); }));
		}
	}
}
