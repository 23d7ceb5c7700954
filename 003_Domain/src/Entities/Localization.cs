/*
 * Serves localized strings from key:value text files in the streaming assets lang folder. Init
 * must run first to read the language table, because Load rejects any code not listed there. Load
 * then replaces the active string map and LangCode. Get falls back to a %key% placeholder when no
 * language is loaded or a key is missing, so text stays visible on failure.
 */
namespace Domain.Entities
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
    /// Предоставляет локализованные строки
    /// </summary>
	public static class Localization
	{
		private static readonly string LanguagesDirectory = $"{Application.streamingAssetsPath}/lang";
		private static readonly string LanguageTableFilePath = $"{LanguagesDirectory}/langtable";

		private const string LanguageFileExtension = "lang";
		private const string DefaultLanguageCode = "en";

		public static IDictionary<string, string> LangTable;
		private static IDictionary<string, string> map;

		public static string LangCode { get; private set; }

		public static void Init()
		{
			// If the langtable file cannot be read, LangTable stays null, and every later Load
			// call fails on it.
			LangTable = PairReader.Read(LanguageTableFilePath);
		}

		/// <summary>
		/// Загрузка языка
		/// </summary>
		/// <param name="langCode">Код загружаемого языка (en|ru|...)</param>
		public static void Load(string langCode)
		{
			try
			{
				if (!LangTable.ContainsKey(langCode))
					throw new Exception("Language not found");

				// The map is replaced only after a full successful read, so on failure the
				// previous language stays active.
				map = PairReader.Read($"{LanguagesDirectory}/{langCode}.{LanguageFileExtension}");

				LangCode = langCode;

				Debug.Log("Localization :: Загружен язык " + langCode);
			}
			catch (Exception ex)
			{
				Debug.LogError($"{nameof(Localization)} :: Exception while loading language {langCode} :\n{ex}");
				throw;
			}
		}

		/// <summary>
		/// Установить дефолтный язык
		/// </summary>
		public static void LoadDefault()
		{
			try
			{
				Load(DefaultLanguageCode);
			}
			catch (Exception)
			{
				// The error is swallowed; if no language was loaded earlier, Get returns %key%
				// placeholders from then on.
				Debug.LogError("Localization :: Не удалось установить default language. Работают заглушки.");
			}
		}

		public static string Get(R value)
		{
			var valueName = value.ToString();

			if (map == null || !map.ContainsKey(valueName))
				return $"%{valueName}%";

			return map[valueName];
		}

		public static string Get(R value, params object[] args)
		{
			// A %key% placeholder has no format items, so the args are ignored when the key is
			// missing.
			return string.Format(Get(value), args);
		}

		public static string Localized(this R value) => Get(value);

		public static string Localized(this R value, params object[] args) => Get(value, args);
	}
}
