/*
 * Launches a tour. It chooses online or offline metadata loading from the tour's cache record,
 * loads the metadata, stores it as the current meta and asks the launcher to start. The shared
 * playing state moves from Launching to Playing. On any failure the state is reset to NotPlaying
 * and the error is rethrown as a MessageException carrying a localized reason.
 */
namespace Domain.UseCases.Playing
{
	using Contracts;
	using Contracts.Cache;
	using Core;
	using UniRx.Async;
	using Entities;
	using System;
	using System.Threading;
	using UnityEngine;

	public class LaunchTourUseCase
	{
		public enum LaunchMode { Online, Offline }

		private readonly ITourLauncherService tourLauncherService;
		private readonly ITourStateObservableRepository playingState;
		private readonly ICurrentMetaRepository currentMetaRepository;
		private readonly GetTourMeta getTourMeta;
		private readonly ITourCacheRecord tourCacheRecords;

		public LaunchTourUseCase(
			ITourLauncherService tourLauncherService,
			ITourStateObservableRepository playingState,
			ICurrentMetaRepository currentMetaRepository,
			GetTourMeta tourMeta,
			ITourCacheRecord tourCacheRecords
		)
		{
			this.tourLauncherService = tourLauncherService;
			this.playingState = playingState;
			this.currentMetaRepository = currentMetaRepository;
			getTourMeta = tourMeta;
			this.tourCacheRecords = tourCacheRecords;
		}

		public UniTask<ITourObject> ExecuteAsync(int tourId, CancellationToken cancellationToken = default)
		{
			// A tour with no cache record loads online; a tour whose record is marked offline
			// loads from the cache.
			var stateRecord = tourCacheRecords.Get(tourId);

			return ExecuteAsync(tourId, stateRecord == null ? LaunchMode.Online : (stateRecord.Value.IsOffline ? LaunchMode.Offline : LaunchMode.Online), cancellationToken);
		}


		public async UniTask<ITourObject> ExecuteAsync(int tourId, LaunchMode mode, CancellationToken cancellationToken = default)
		{
			playingState.Set(TourPlayingStatus.Launching);

			Core.Utils.TourMetaDataDeserializing.TourMetaData meta;
			try
			{
				meta = mode == LaunchMode.Online ?
					await getTourMeta.FromServerAsync(tourId) :
					await getTourMeta.FromCache(tourId);
			}
			catch (MessageException)
			{
				// This message is already meant for the user, so it is rethrown unchanged once the
				// state is reset.
				playingState.Set(TourPlayingStatus.NotPlaying);
				throw;
			}
			catch (Api.Server.VelvovexErrorException ex)
			{
				playingState.Set(TourPlayingStatus.NotPlaying);
				// The server's concatenated error messages fill the format slot of the
				// launch-failure text.
				throw new MessageException(R.TourCannotBeLaunched_f, ex.Message);
			}
			catch (NetworkException)
			{
				playingState.Set(TourPlayingStatus.NotPlaying);
				throw new MessageException(R.TourCannotBeLaunched_f, R.NoInternetConnectionMessage.Localized());
			}
			catch (Exception ex)
			{
				// This catch comes last so the specific handlers above take precedence. Unexpected
				// errors are logged in full, because the user sees only the generic metadata
				// message.
				Debug.LogException(ex);

				playingState.Set(TourPlayingStatus.NotPlaying);

				throw new MessageException(R.TourCannotBeLaunched_f, R.MetadataError.Localized());
			}

			// The meta and tour id are stored before the status becomes Playing, so both are in
			// place when that change is observed.
			playingState.TourId = meta.Id;
			currentMetaRepository.Set(meta);

			try
			{
				playingState.Set(TourPlayingStatus.Playing);
    
				return await tourLauncherService.Launch();
			}
			catch (Exception ex)
			{
				playingState.Set(TourPlayingStatus.NotPlaying);

				Debug.LogException(ex);

				// Any launcher failure, whatever its type, is reported with the same localized
				// launcher error.
				throw new MessageException(R.TourCannotBeLaunched_f, R.LauncherError.Localized());
			}
		}
	}
}
