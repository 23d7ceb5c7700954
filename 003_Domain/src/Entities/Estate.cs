/*
 * Holds one estate's id, title, tour count, preview and creation text as a mutable value type,
 * with a one-line ToString for logging.
 */
namespace Domain.Entities
{
	public struct Estate
	{
		public Estate(int id, string title, int tourCount, string preview, string created)
		{
			Id = id;
			Title = title;
			TourCount = tourCount;
			Preview = preview;
			Created = created;
		}

		public int Id { get; set; }
		public string Title { get; set; }
		public int TourCount { get; set; }
		public string Preview { get; set; }
		public string Created { get; set; }

		/// <summary>
		/// Fields are joined with " | " after an "Estate : " prefix.
		/// </summary>
		public override string ToString() =>
			$"Estate : {Id} | {Title} | {TourCount} | {Preview} | {Created}";
	}
}
