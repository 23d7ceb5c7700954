namespace Domain.Entities
{
	/// <summary>
    /// Модель записи о кэшированном туре
    /// </summary>
	public struct CacheRecord
	{
		/// <summary>
		/// Записанный в записи id тура
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Директория с кэшированными файлами тура
		/// </summary>
		public string Destination { get; set; }
    }
}
