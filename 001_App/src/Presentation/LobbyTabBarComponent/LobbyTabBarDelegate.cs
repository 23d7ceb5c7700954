/*
 * Supplies the lobby tab bar with its tab data and tab objects. InitTabs fills TabsData with two
 * localized captions, and MakeTab instantiates a prefab chosen by the tab's position, then sets
 * its caption. InitTabs must run before MakeTab, which reads TabsData.Count.
 */
using System;
using System.Collections.Generic;
using App.Presentation.TabBarComponent;
using Domain.Entities;
using UniRx;
using UnityEngine;
using Zenject;

namespace App.Presentation.LobbyTabBarComponent
{
	public class LobbyTabBarDelegate : MonoBehaviour, ITabBarDelegate
	{
		public enum LobbyTabs
		{
			MyTours,
			DemoTours
		}

		public IList<TabDataBase> TabsData { get; set; }

		public ReactiveProperty<int> CurrentTab { get; } = new ReactiveProperty<int>();

		[SerializeField] LobbyTab tabLeftPrefab;
		[SerializeField] LobbyTab tabMidPrefab;
		[SerializeField] LobbyTab tabRightPrefab;

		public void InitTabs()
		{
			var tabsData = new Boo.Lang.List<TabDataBase>();
			tabsData.Add(new LobbyTabData(Localization.Localized(R.LobbyTabMyTours)));
			tabsData.Add(new LobbyTabData(Localization.Localized(R.LobbyTabExamples)));

			TabsData = tabsData;
		}

		public TabBase MakeTab(int index, TabDataBase data)
		{
			// The cast throws if data is not a LobbyTabData.
			var d = (LobbyTabData) data;
			var tab = Instantiate(SelectPrefabByTabIndex(index));
			tab.Title = d.Title;
			return tab;
		}

		/// <summary>
		/// Определяет какой префаб вложить
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		LobbyTab SelectPrefabByTabIndex(int index)
		{
			if (index < 0 || index >= TabsData.Count)
			{
				throw new IndexOutOfRangeException();
			}

			if (index == 0)
			{
				return tabLeftPrefab;
			}

			// With one tab, the index-0 check wins and that tab uses the left prefab. With two
			// tabs, index 1 gets the right prefab and no middle prefab is used.
			if (index == TabsData.Count - 1)
			{
				return tabRightPrefab;
			}

			return tabMidPrefab;
		}
	}
}
