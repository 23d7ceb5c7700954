namespace Domain.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using UnityEngine;
	using Contracts;

	/// <summary>
	/// Configuration provider
	/// 
	/// Используйте Set для установки значения конфигурации 
	/// Value для получения значения
	/// </summary>
	public static class Configuration
	{
		/// <summary>
		/// Null until Load or UseDefaultAndWriteToDisk runs; Set and Value need one of them to run
		/// first.
		/// </summary>
		private static Dictionary<Cfg, object> config;
		private static readonly Dictionary<Cfg, object> defaultConfig = new Dictionary<Cfg, object>
		{
			{Cfg.AppDomain, "https://tours.example/"},
			{Cfg.ApiDomain, "https://tours.example/api/"},
			{Cfg.FilesDomain, AppPath.DefaultCache},
			{Cfg.Fps, 120 },
			{Cfg.Lang, CultureInfo.InstalledUICulture.TwoLetterISOLanguageName},
			{Cfg.UseAzimuth, true},
			{Cfg.HintMode, HintMode.OncePerLaunch},
			{Cfg.TeleportDistance, 8f},
			{Cfg.Teleport, true},
			{Cfg.UmpEnabled, false},
		};

		/// <summary>
		/// Создание конфигурационного файла с параметрами по умолчанию
		/// </summary>
		public static void UseDefaultAndWriteToDisk(IJsonSerializer serializer)
		{
			// A copy, so later Set calls never change the defaults.
			config = new Dictionary<Cfg, object>(defaultConfig);
			Save(serializer);
		}

		/// <summary>
		/// Загружает конфиг файл или записывает конфиг файл с параметрами по умолчанию.
		/// Проверяет, есть ли все необходимые записи параметры конфигурации.
		/// Записывает недостающие при необходимости.
		/// </summary>
		public static void Load(IJsonDeserializer<Dictionary<Cfg, object>> deserializer, IJsonSerializer serializer)
		{
			// A missing file is created from defaults.
			if (!File.Exists(AppPath.ConfigPath))
			{
				UseDefaultAndWriteToDisk(serializer);
				return;
			}

			try
			{
				var text = File.ReadAllText(AppPath.ConfigPath);

				try
				{
                    config = deserializer.Deserialize(text);
				}
				catch (Exception)
				{
					UseDefaultAndWriteToDisk(serializer);
					return;
				}

				var broken = false;

				// Keys added to Cfg later get their default values, and the file is rewritten only
				// if something was added.
				foreach (Cfg cfg in Enum.GetValues(typeof(Cfg)))
				{
					if (!config.ContainsKey(cfg))
					{
						broken = true;
						config.Add(cfg, defaultConfig[cfg]);
                    }
                }

				if(broken)
					Save(serializer);
			}
			catch (Exception ex) {
				Debug.LogError($"Configuration :: Load : {ex}");
				throw;
			}
		}

		/// <summary>
		/// Пишет текущий config на диск в config.json файл
		/// </summary>
		public static void Save(IJsonSerializer serializer)
		{
			string json = serializer.Serialize(config);

			var dirPath = Path.GetDirectoryName(AppPath.ConfigPath);
			// The Local app folder may not exist on first run.
			if(!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);

			File.WriteAllText(AppPath.ConfigPath, json);
		}

		/// <summary>
		/// Записывает конфигурационный параметр value со значением value
		/// </summary>
		/// <param name="cfg"></param>
		/// <param name="value"></param>
		public static void Set(this Cfg cfg, object value)
		{
			// Only changes memory; call Save to persist.
			config[cfg] = value;
		}

		/// <summary>
		/// Получить значение параметра конфигурации
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="cfg"></param>
		/// <returns></returns>
		public static T Value<T>(this Cfg cfg)
		{
			// Deserialized JSON holds numbers as long or double and enums as strings, so these
			// types are converted instead of cast.
			if (typeof(T) == typeof(long))
				return (T)(object)Convert.ToInt64(config[cfg]);
			else if (typeof(T).IsEnum)
				return (T)Enum.Parse(typeof(T), config[cfg].ToString());
			else if (typeof(T) == typeof(float))
				return (T)(object)Convert.ToSingle(config[cfg]);
			else if (typeof(T) == typeof(int))
				return (T)(object)Convert.ToInt32(config[cfg]);
			else if (typeof(T) == typeof(bool))
				return (T)(object)Convert.ToBoolean(config[cfg]);
			else
				return (T)config[cfg];
		}
	}
}
