using App.Presentation.TabBarComponent;
using TMPro;
using UnityEngine;

namespace App.Presentation.LobbyTabBarComponent
{
	public class LobbyTabData : TabDataBase
	{
		public string Title { get; }

		public LobbyTabData(string title)
		{
			Title = title;
		}
	}
}
