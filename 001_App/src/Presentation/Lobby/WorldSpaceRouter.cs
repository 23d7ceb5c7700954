/*
 * Switches the lobby's world-space panels between an estate grid, a tour grid and an empty state.
 * The navigation methods write the mode, the estate and the demo flag into the shared
 * DataRefresher. ShowBadges then clears both containers, awaits a refresh and adds back the
 * header, the page view and the tab bar. Badge clicks, header clicks and logout events drive
 * navigation. Initialize must run before any navigation, because it resolves the two containers
 * that the other methods use.
 */
using System;
using System.Net;
using Domain.Contracts;
using Domain.Entities;
using Domain.UseCases.Api.Server;
using Domain.UseCases.Authorization;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;
using App.Gateways;
using App.Presentation.BadgesComponents;
using App.Presentation.LobbyTabBarComponent;
using App.Presentation.TabBarComponent;
using App.Presentation.ToastComponent;

namespace App.Presentation.Lobby
{
	public class WorldSpaceRouter : MonoBehaviour, IInitializable
	{
		/// <summary>
		/// Executed when a non-demo estate list is requested while authService reports no auth.
		/// </summary>
		public ReactiveCommand IntentToAuth = new ReactiveCommand();
		/// <summary>
		/// Assigned to the tab bar in Start, so code must set it before Start runs.
		/// </summary>
		[HideInInspector] public LobbyTabBarDelegate lobbyTabBarDelegate;


		/// <summary>
		/// Корневой объект для каналов ТВВР
		/// </summary>
		[SerializeField] GameObject tvvrRoot;

		/// <summary>
		/// Корневой объект для каналов VR
		/// </summary>
		[SerializeField] GameObject vrRoot;

		/// <summary>
		/// Контейнер для каналов ТВВР
		/// </summary>
		IContainer<RectTransform> tvvrContainer;

		/// <summary>
		/// Контейнер для каналов VR
		/// </summary>
		IContainer<RectTransform> vrContainer;

		[Inject] private IAuthService authService;
		[SerializeField] private RectTransform tabBar;
		[SerializeField] BadgesController badgesController;
		[Inject] UltimateUiController ultimateUiController;
		[Inject] LogoutUseCase logoutUseCase;
		[SerializeField] private TabBar TabBar;
		[Inject] private ObserveLogoutHack observeLogout;
		[Inject] private IsDemoTourService isDemoTourService;

		public void Initialize()
		{
			tvvrContainer = tvvrRoot.GetComponent<IContainer<RectTransform>>();
			vrContainer = vrRoot.GetComponent<IContainer<RectTransform>>();
			CreateSubscription();
			
			// After logout the router falls back to the demo estate list, which skips the auth
			// check.
			observeLogout.logout.Subscribe((_ =>
			{
				ToEstates(true);
			}));
		}
		private void Start()
		{
			TabBar.Delegate = lobbyTabBarDelegate;
		}


		void CreateSubscription()
		{
			badgesController.badgeClick.Subscribe(o =>
			{
				switch (o)
				{
					// An estate badge opens that estate's tours and keeps the current demo flag.
					case EstateBadgesBinder.EstateBadgeBindPayload p:
					{
						var isDemo = DataRefresher.isDemo;
						ToTours(p.Model.Id, p.Title, isDemo);
						break;
					}

					// A tour badge asks the UI controller to play that tour by its id.
					case TourBadgesBinder.TourBadgeBindPayload tourPayload:
					{
						ultimateUiController.IntentToPlay(tourPayload.Model.Id);
						break;
					}
				}
			});

			// Clicking the header returns to the estate list in the current demo mode.
			header.Click.Subscribe((unit =>
			{
				ToEstates(DataRefresher.isDemo);
			}));
		}

		/// <summary>
		/// Shows the tour grid with Cold set, leaving the estate id, name and demo flag as they
		/// already are in DataRefresher.
		/// </summary>
		public void ToToursCold()
		{
			DataRefresher.Cold = true;
			DataRefresher.gridMode = DataRefresher.GridMode.Tours;
			ShowBadges();
		}
		

		/// <summary>
		/// Перейти в список экскурсий
		/// </summary>
		/// <param name="estateId">ид недвижимости</param>
		/// <param name="estateName">название недвижимости</param>
		/// <param name="isDemo">демо недвижимость или нет</param>
		public void ToTours(int estateId, string estateName, bool isDemo)
		{
			DataRefresher.isDemo = isDemo;
			DataRefresher.EstateId = estateId;
			DataRefresher.EstateName = estateName;
			DataRefresher.Cold = false;
			DataRefresher.gridMode = DataRefresher.GridMode.Tours;
			ShowBadges();
		}

		/// <summary>
		/// Перейти к списку недвижимости
		/// </summary>
		/// <param name="isDemo">демо недвижимость или нет</param>
		public void ToEstates(bool isDemo)
		{
			DataRefresher.Cold = false;
			// Demo lists skip the auth check. A real list without auth empties both containers and
			// fires IntentToAuth, and it leaves the mode and demo flag unchanged.
			if (!isDemo && !authService.HasAuth)
			{
				ToEmpty();
				IntentToAuth.Execute();
				return;
			}
			
			DataRefresher.isDemo = isDemo;
			DataRefresher.gridMode = DataRefresher.GridMode.Estates;
			ShowBadges();
		}

		/// <summary>
		/// Callers do not wait for this method. It returns to them at the first await, and the
		/// panels appear only once the refresh finishes.
		/// </summary>
		private async void ShowBadges()
		{
			// Clearing first keeps the old panels hidden while the refresh is pending.
			ToEmpty();

			try
			{
				await DataRefresher.Refresh();
			}
			catch (VelvovexErrorException e)
			{
				// EstateNotFound restarts at the estate list. That nested ShowBadges runs on its
				// own, and the error toast below is still shown.
				if (e.FirstCode == ErrorCode.EstateNotFound)
				{
					/*Переходим в /estate, т.к. файлы тура удалили и получаем NoContent*/
					ToEstates(DataRefresher.isDemo);
				}

				Toast.ErrorToast(e.FirstMessage, Toast.Short).Show();
				return;
			}

			// In tour mode the header is added to the container before the page view.
			if (DataRefresher.gridMode == DataRefresher.GridMode.Tours)
			{
				tvvrContainer.Add((RectTransform) header.transform);
			}

			tvvrContainer.Add(pageViewExtendeedTransform);
			vrContainer.Add(tabBar);
		}

		/// <summary>
		/// Empties both containers. It also runs as the first step of every ShowBadges call and on
		/// the auth-required path.
		/// </summary>
		public void ToEmpty()
		{
			vrContainer.Clear();
			tvvrContainer.Clear();
		}

		/// <summary>
		/// Holds the navigation state that the To* methods write and that ShowBadges refreshes.
		/// </summary>
		public DataRefresher DataRefresher;
		public BadgesGridHeader header;
		[SerializeField] private RectTransform pageViewExtendeedTransform;
	}
}
