/*
 * Marks transport failures from either UnityWebRequest or HttpClient; uri is set only in the
 * UnityWebRequest case and stays null otherwise.
 */
namespace Domain.Entities
{
    using System;
    using System.Net.Http;
    using UnityEngine.Networking;

	public class NetworkException : Exception
	{
		public NetworkException(UnityWebRequest uwr) : base(uwr.error)
		{
			uri = uwr.uri;
		}

		public NetworkException(HttpRequestException ex) : base(ex.Message)
		{
		}

		public Uri uri;
	}
}
