/*
 * Client for the tour server's HTTP API, which also holds the signed-in user's token and email.
 * The constructor builds a query prefix with the client, version, API version and language, and
 * every request appends it. It then tries to restore a remembered token from PlayerPrefs and wipes
 * the stored credentials if none is usable. Authentication posts a login form through HttpClient.
 * The other calls are GET requests through UnityWebRequest that return the raw response text for
 * callers to parse, and most of them send the held token as auth_token.
 */
using App.Gateways.Server;
using Domain.Contracts;
using Domain.Entities;
using Domain.UseCases.Api.Server;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Domain.UseCases.Api
{
	using UniRx.Async;
	using UnityEngine;
	using UnityEngine.Networking;

	public class Api : IAuthService
	{
		private readonly string defaultQuery;

		private string appDomain;
		private string apiDomain;
		private readonly IJsonDeserializer<UsersDotAuthorizeResponse> authResponseDeserializer;

		private const string playerPrefsTokenKey = "token";
		private const string playerPrefsEmailKey = "email";

		private string email;

		public string Token => token;
		private string token = "";
		
		public Api(
			string appDomain,
			string apiDomain,
			string clientType,
			string clientVersion,
			string apiVersion,
			string lang,
			IJsonDeserializer<UsersDotAuthorizeResponse> authResponseDeserializer
		)
		{
			// For example, clientType "pc", clientVersion "1.0", apiVersion "2" and lang "en" give
			// client=pc&client_version=1.0&v=2&lang=en; the values are inserted without URL
			// escaping.
			defaultQuery = $"client={clientType}" +
				$"&client_version={clientVersion}" +
				$"&v={apiVersion}" +
				$"&lang={lang}";

			this.appDomain = appDomain;
			this.apiDomain = apiDomain;
			this.authResponseDeserializer = authResponseDeserializer;

			try
			{
				// A missing or empty stored token throws here; the catch then clears PlayerPrefs,
				// so the instance starts signed out with an empty token and email.
				RestoreToken();
			}
			catch (Exception ex)
			{
				Debug.Log($"Не удалось восстановить токен : {ex}");

				ForgetToken();
			}
		}

		public async UniTask<User> Authentication(string email, string password, bool remember)
		{
			var content = new FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string,string>(playerPrefsEmailKey, email),
				new KeyValuePair<string, string>("password", password)
			});

			// PostAsync buffers the response body by default, so ReadAsStringAsync below still
			// works after this client is disposed in finally.
			var httpClient = new HttpClient();
			HttpResponseMessage responseMessage = null;

			try
			{
				httpClient.BaseAddress = new Uri(apiDomain, UriKind.Absolute);
				responseMessage = await httpClient.PostAsync($"users.authorize?{defaultQuery}", content);
			}
			catch (HttpRequestException ex)
			{
				// Only transport failures become NetworkException; other exceptions, such as a
				// malformed apiDomain URI, pass through unchanged.
				throw new NetworkException(ex);
			}
			finally
			{
				httpClient.Dispose();
			}

			// Any non-2xx status throws here before the body is parsed, so any error JSON in such
			// a response is never read.
			if (!responseMessage.IsSuccessStatusCode)
				throw new Exception("Ответ не 200");

			var responseText = await responseMessage.Content.ReadAsStringAsync();

			var responseModel = authResponseDeserializer.Deserialize(responseText);

			if (responseModel.HasErrors)
			{
				throw new VelvovexErrorException(responseModel.errors);
			}
			
			// With remember set, the token and email are saved to PlayerPrefs. Otherwise any
			// stored pair is deleted and the new token is kept only in memory. ForgetToken must
			// run before the assignments, because it also blanks both fields.
			if (remember)
				RememberCredentials(responseModel.Token, email);
			else
			{
				ForgetToken();

				this.token = responseModel.Token;
				this.email = email;
			}

			// Only the user id is returned; the token stays inside this class.
			return new User() { Id = responseModel.Id };
		}

		/// <summary>
		/// Clears credentials locally only; no request is sent to the server.
		/// </summary>
		public async UniTask Deauthentication()
		{
			ForgetToken();
		}

		/// <summary>
		/// True whenever a token is held, whether restored or newly obtained; the token is not
		/// checked against the server.
		/// </summary>
		public bool HasAuth => !string.IsNullOrEmpty(token);

		public string Credentials => email;

		private void RememberCredentials(string token, string email)
		{
			this.token = token;
			this.email = email;

			PlayerPrefs.SetString(playerPrefsTokenKey, token);
			PlayerPrefs.SetString(playerPrefsEmailKey, email);
			PlayerPrefs.Save();
		}

		private void ForgetToken()
		{
			PlayerPrefs.DeleteKey(playerPrefsTokenKey);
			PlayerPrefs.DeleteKey(playerPrefsEmailKey);
			PlayerPrefs.Save();

			token = string.Empty;
			email = string.Empty;
		}

		/// <summary>
		/// Восстановление данных о пользователе из сохраненных PlayerPrefs
		/// </summary>
		/// <exception cref="Exception">Если нет сохраненных данных или они не сработали при попытке использовать</exception>
		private void RestoreToken()
		{
			if (!PlayerPrefs.HasKey(playerPrefsTokenKey))
				throw new Exception("RestoreToken :: Нет токена");

			var restoredToken = PlayerPrefs.GetString(playerPrefsTokenKey);
			if (string.IsNullOrEmpty(restoredToken))
			{
				Debug.LogError("RestoreToken :: В хранилище NullOrEmpty token");
				throw new Exception("RestoreToken :: В хранилище NullOrEmpty token");
			}

			token = restoredToken;
			// A missing email key yields an empty string.
			email = PlayerPrefs.GetString(playerPrefsEmailKey);
		}

		private async UniTask<string> GetStringAsync(string uri)
		{
			// uri is appended to apiDomain as it stands, so apiDomain must end with a slash. The
			// using block releases the request after its text has been read.
			using (var request = UnityWebRequest.Get(apiDomain + uri))
			{
				UnityWebRequest uwr = await request.SendWebRequest();

				uwr.ThrowIfError();

				return uwr.downloadHandler.text;
			}
		}

		/// <summary>
		/// Unlike the other calls, this one takes the token as an argument and rejects an empty one
		/// synchronously, before any request is sent.
		/// </summary>
		public UniTask<string> EstatesDotGetListAsync(string authToken)
		{
			if (string.IsNullOrEmpty(authToken))
				throw new ArgumentException("authToken is required");

			return GetStringAsync($"estates.getList?{defaultQuery}&auth_token={authToken}");
		}

		
		/// <summary>
		/// Uses the held token; when signed out, auth_token is sent with an empty value.
		/// </summary>
		public UniTask<string> ToursDotGetListAsync(int estateId)
		{
			return GetStringAsync($"tours.getList?{defaultQuery}&estate_id={estateId}&auth_token={token}");
		}

		public UniTask<string> ToursDotGetMetaAsync(int tourId)
		{
			return GetStringAsync($"tours.getMeta?{defaultQuery}&id={tourId}&auth_token={token}");
		}

		/// <summary>
		/// auth_token is appended only when authToken is non-null; an empty string still adds an
		/// empty parameter.
		/// </summary>
		public UniTask<string> ToursDotGetFilesAsync(int tourId, int resolution, string authToken = null)
		{
			return GetStringAsync($"tours.getFiles?{defaultQuery}&id={tourId}&resolution={resolution}{(authToken == null ? "" : "&auth_token=" + authToken)}");
		}

		/// <summary>
		/// The portfolio and version calls send no token.
		/// </summary>
		public UniTask<string> PortfolioDotGetEstates()
		{
			return GetStringAsync($"portfolio.getEstates?{defaultQuery}");
		}

		public UniTask<string> PortfolioDotGetTours(int estateId)
		{
			return GetStringAsync($"portfolio.getTours?{defaultQuery}&estate_id={estateId}");
		}

		public UniTask<string> MiscDotAppVersion()
		{
			return GetStringAsync($"misc.appVersion?{defaultQuery}");
		}
	}
}
