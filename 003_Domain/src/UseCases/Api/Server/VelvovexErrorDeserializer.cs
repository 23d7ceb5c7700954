namespace Domain.UseCases.Api.Server
{
	using System.Collections.Generic;
	using Entities;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	public static class VelvovexErrorDeserializer
	{
		private struct VelvovexErrorsModel
		{
			public App.Gateways.Server.VelvovexError[] errors;
		}

		/// <summary>
		/// Returns null when the text is not JSON or does not match the errors model; callers
		/// treat null as no error.
		/// </summary>
		public static IEnumerable<App.Gateways.Server.VelvovexError> Deserialize(string json)
		{
			try
			{
                return JsonConvert.DeserializeObject<VelvovexErrorsModel>(json).errors;
            }
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// Passes Deserialize's result through; JSON without errors gives an exception with none.
		/// </summary>
		public static VelvovexErrorException DeserializeAsException(string json)
		{
			return new VelvovexErrorException(Deserialize(json) ?? new App.Gateways.Server.VelvovexError[0]);
		}

		/// <summary>
		/// Если <see cref="Deserialize(string)"/> json вернул VelvovexErrorsModel, то вернёт его как исключение
		/// </summary>
		/// <param name="json">Десериализируемый json</param>
		/// <exception cref="VelvovexErrorException"></exception>
		public static void ThrowIfVelvovexError(string json)
		{
			var error = Deserialize(json);
			if (error == null) return;
			
			throw new VelvovexErrorException(error);
		}
	}
}
