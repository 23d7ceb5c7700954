/*
 * One tab of the lobby tab bar, with a caption that can be set and a highlight object that Select
 * shows and UnSelect hides.
 */
using App.Presentation.TabBarComponent;
using TMPro;
using UnityEngine;

namespace App.Presentation.LobbyTabBarComponent
{
	public class LobbyTab : TabBase
	{
		[SerializeField] private TextMeshProUGUI title;

		[SerializeField] private GameObject highlight;

		public string Title
		{
			set => title.text = value;
		}

		public override void Select()
		{
			highlight.SetActive(true);
		}

		public override void UnSelect()
		{
			highlight.SetActive(false);
		}
	}
}
