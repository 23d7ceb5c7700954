/*
 * Returns the floors, keyed by int, of the tour metadata currently held in the repository, which
 * LaunchTourUseCase sets.
 */
namespace Domain.UseCases.Playing
{
	using Contracts;
	using Core.Utils.TourMetaDataDeserializing;
	using System.Collections.Generic;

	public class GetFloorsUseCase
	{
		private readonly ICurrentMetaRepository metaRepository;

		public GetFloorsUseCase(ICurrentMetaRepository metaRepository)
		{
			this.metaRepository = metaRepository;
		}

		public IDictionary<int, Floor> Execute()
		{
			return metaRepository.Get().Floor;
		}
	}
}
