namespace Domain.Entities
{
	using System;
	using System.IO;
	using UnityEngine;

	public static class AppPath
	{
		/// <summary>
		/// Путь к локальной папке C:/User/admin/AppData/Roaming
		/// </summary>
		public static readonly string Roaming = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			Application.companyName,
			Application.productName
		);

		/// <summary>
		/// Путь к локальной папке C:/User/admin/AppData/Local
		/// </summary>
		public static readonly string Local = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			Application.companyName,
			Application.productName
		);

		/// <summary>
		/// Путь к папке кэша из конфигурации
		/// </summary>
		public static string Cache => Configuration.Value<string>(Cfg.FilesDomain);

		/// <summary>
		/// Путь к папке кэша по умолчанию в AppData/Local
		/// </summary>
		public static readonly string DefaultCache = Path.Combine(Local, "cache/");

		/// <summary>
		/// Путь к конфиг файлу
		/// </summary>
		public static readonly string ConfigPath = Path.Combine(Local, "config.json");
	}
}
