/*
 * Wraps a failed UnityWebRequest, taking its error text as the message and keeping its status code
 * and URI.
 */
namespace Domain.Entities
{
	using System;
    using UnityEngine.Networking;

	public class HttpException : Exception
	{
		public HttpException(UnityWebRequest uwr) : base(uwr.error)
		{
			responseCode = uwr.responseCode;
			uri = uwr.uri;
		}

		public long responseCode;
		public Uri uri;
	}
}
