/*
 * Loads estates or tours, depending on gridMode, and renders them as badges through the
 * BadgesController. Refresh cancels any run still in flight by replacing the cancellation source.
 * Each list is then fetched and rendered twice, first through ExecuteAsync and then through
 * ExecuteForceRevalidateAsync, with isDemo choosing the portfolio use cases over the regular ones.
 * Rendering loads every preview before passing payloads to the controller, and a cancelled run
 * throws before it reaches the controller.
 */
using Domain.Entities;
using Domain.UseCases;
using Domain.UseCases.Api;
using System;
using System.Linq;
using System.Threading;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Zenject;

namespace App.Presentation.BadgesComponents
{
    public class DataRefresher : MonoBehaviour
    {
        public enum GridMode
        {
            Tours,
            Estates
        }

        /// <summary>
        /// When set, Refresh only updates the header and loads nothing.
        /// </summary>
        public bool Cold;

        public bool isDemo = true;

        /// <summary>
        /// Used as the tours query key in Tours mode, where EstateName becomes the header title.
        /// </summary>
        public int EstateId;
        public string EstateName;
        public GridMode gridMode = GridMode.Estates;

        [Inject] private GetPreviewImageUseCase getPreviewImageUseCase;
        [Inject] private GetEstatesList getEstates;
        [Inject] private GetPortfolioEstatesList getPortfolioEstates;
        [Inject] private GetToursList getToursList;
        [Inject] private GetPortfolioToursList getPortfolioToursList;

        [Inject] private global::Domain.UseCases.Api.Api api;

        [SerializeField] private BadgesController badgesController;

        
        private CancellationTokenSource processCancellationTokenSource;

        [SerializeField] private BadgesCreator tourBadgeCreator;
        [SerializeField] private BadgesCreator estateBadgeCreator;
        private PreviewSource previewSource;
        
        /// <summary>
        /// True while a run is active; set back to false when the run ends, fails or is cancelled.
        /// </summary>
        private ReactiveProperty<bool> Processing = new ReactiveProperty<bool>(false);
        
        public BadgesGridHeader header;

        private void Awake()
        {
            previewSource = new PreviewSource(getPreviewImageUseCase.ExecuteAsync);
        }

         async UniTask RefreshTours()
        {
            // This call's own token, so a later Refresh that replaces the source cancels it.
            var token = processCancellationTokenSource.Token;
            try
            {
                TourBadge[] tours;
                if (isDemo)
                {
                    tours = await getPortfolioToursList.ExecuteAsync(EstateId, token);
                }
                else
                {
                    tours = await getToursList.ExecuteAsync(EstateId, token);
                }

                // The list from ExecuteAsync is shown at once; the force-revalidated list fetched
                // next is rendered over it.
                await RenderTours(tours, token);
                
                if (isDemo)
                {
                    tours = await getPortfolioToursList.ExecuteForceRevalidateAsync(EstateId, token);
                }
                else
                {
                    tours = await getToursList.ExecuteForceRevalidateAsync(EstateId, token);
                }

                await RenderTours(tours, token);
            }
            catch (NetworkException)
            {
                Processing.Value = false;
            }
            catch (OperationCanceledException)
            {
                Processing.Value = false;
            }
        }

        
        async UniTask RefreshEstates()
        {
            var token = processCancellationTokenSource.Token;
            try
            {
                Estate[] estates;
                if (isDemo)
                {
                    estates = await getPortfolioEstates.ExecuteAsync(token);
                }
                else
                {
                    estates = await getEstates.ExecuteAsync(token);
                }

                await RenderEstates(estates, token);
                
                if (isDemo)
                {
                    estates = await getPortfolioEstates.ExecuteForceRevalidateAsync(token);
                }
                else
                {
                    estates = await getEstates.ExecuteForceRevalidateAsync(token);
                }
                
                await RenderEstates(estates, token);
            }
            catch (NetworkException)
            {
                Processing.Value = false;
            }
            catch (OperationCanceledException)
            {
                Processing.Value = false;
            }
        }
        
        public async UniTask Refresh()
        {
            // The header title is set before the Cold check, so even a cold refresh updates it.
            if (gridMode == GridMode.Tours)
            {
                header.Title = EstateName;
            }
            
            if (Cold)
            {
                // Обновление в "холодном" режиме, без обращения к репозитарию
                return;
            }

            Processing.Value = true;
            
            // There is no source before the first run, hence the null check.
            processCancellationTokenSource?.Cancel();
            processCancellationTokenSource = new CancellationTokenSource();

            if (gridMode == GridMode.Estates)
            {
                await RefreshEstates();
                
                Processing.Value = false;
            }
            else if (gridMode == GridMode.Tours)
            {
                await RefreshTours();
                
                Processing.Value = false;
            }
        }

        private async UniTask RenderTours(TourBadge[] tours, CancellationToken token)
        {
            // Relative preview paths resolve against the configured app domain; an absolute
            // preview URI replaces the base.
            var baseUri = new Uri(Configuration.Value<string>(Cfg.AppDomain), UriKind.Absolute);

            // Each lambda starts one preview load; awaiting the array waits for all of them, with
            // results in list order.
            var payloads = await tours.Select(async tour =>
            {
                var uri = new Uri(baseUri, tour.Preview);
                
                return new TourBadgesBinder.TourBadgeBindPayload
                {
                    Title = tour.Title,
                    Preview = await previewSource.GetPreview(uri),
                    Model = tour
                };
            }).ToArray();
            // A Refresh made while the previews loaded renders its own list instead.
            token.ThrowIfCancellationRequested();

            // The binder casts each view, so tourBadgeCreator's prefab must be a TourBadgeView.
            badgesController.Refresh(
                tourBadgeCreator,
                payloads,
                (payload, view) => TourBadgesBinder.Bind((TourBadgeView) view, payload),
                view => TourBadgesBinder.Unbind((TourBadgeView) view)
            );
            
            // Only the tours path drops Processing here, after the first render, while the
            // revalidating fetch still runs.
            Processing.Value = false;
        }
        
        private async UniTask RenderEstates(Estate[] estates, CancellationToken token)
        {
            var baseUri = new Uri(Configuration.Value<string>(Cfg.AppDomain), UriKind.Absolute);

            var payloads = await estates.Select(async estate =>
            {
                var uri = new Uri(baseUri, estate.Preview);

                return new EstateBadgesBinder.EstateBadgeBindPayload
                {
                    Title = estate.Title,
                    Preview = await previewSource.GetPreview(uri),
                    Model = estate
                };
            }).ToArray();
            token.ThrowIfCancellationRequested();

            // As with tours, the casts require estateBadgeCreator's prefab to be an
            // EstateBadgeView.
            badgesController.Refresh(
                estateBadgeCreator, 
                payloads, 
                (payload, view) => EstateBadgesBinder.Bind((EstateBadgeView) view, payload),
                view => EstateBadgesBinder.Unbind((EstateBadgeView) view)
            );
        }
    }
}
