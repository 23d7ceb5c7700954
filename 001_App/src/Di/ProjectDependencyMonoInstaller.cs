/*
 * Loads configuration and localization for the whole project and defines the Newtonsoft-backed
 * JsonConverter used by the other installers. The configured language is tried first, and any
 * exception from loading it falls back to the default language.
 */
using System;
using System.Collections.Generic;
using Domain.Contracts;
using Domain.Entities;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace App.Di
{
	public class ProjectDependencyMonoInstaller : MonoInstaller
	{
		public override void InstallBindings()
		{
			var jc = new JsonConverter<Dictionary<Cfg, object>>();
			// The same converter object serves as both the deserializer and the serializer.
			Configuration.Load(jc, jc);

			Localization.Init();
			try
			{
				Localization.Load(Configuration.Value<string>(Cfg.Lang));
			}
			catch (Exception)
			{
				Localization.LoadDefault();
			}

			Container.Bind<Presentation.ObserveLogoutHack>().AsSingle();
		}

		/// <summary>
		/// Deserialize returns whatever JsonConvert.DeserializeObject yields. Serialize writes
		/// indented JSON.
		/// </summary>
		public class JsonConverter<T> : IJsonDeserializer<T>, IJsonSerializer
		{
			[NotNull]
			public T Deserialize(string raw)
			{
				return JsonConvert.DeserializeObject<T>(raw);
			}

			[NotNull]
			public string Serialize(object value)
			{
				return JsonConvert.SerializeObject(value, Formatting.Indented);
			}
		}
	}
}
