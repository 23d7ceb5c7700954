/*
 * Stops the running tour. The status goes to Stoping, the launcher stops, the current meta is
 * cleared and the status returns to NotPlaying.
 */
namespace Domain.UseCases.Playing
{
	using System;
	using Contracts;
	using Entities;

	public class StopTourUseCase
	{
		private readonly ITourStateObservableRepository playingState;
		private readonly ITourLauncherService launcher;
		private readonly ICurrentMetaRepository currentMetaRepository;

		public StopTourUseCase(
			ITourStateObservableRepository playingState,
			ITourLauncherService launcher,
			ICurrentMetaRepository currentMetaRepository
		)
		{
			this.playingState = playingState;
			this.launcher = launcher;
			this.currentMetaRepository = currentMetaRepository;
		}

		/// <summary>
		/// Callers cannot await this method; the status reaching NotPlaying is the only sign that
		/// stopping has finished.
		/// </summary>
		public async void Execute()
		{
			playingState.Set(TourPlayingStatus.Stoping);

			await launcher.Stop();

			currentMetaRepository.Set(null);

			playingState.Set(TourPlayingStatus.NotPlaying);
		}
	}
}
