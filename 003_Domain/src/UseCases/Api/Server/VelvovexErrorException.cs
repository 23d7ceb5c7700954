namespace Domain.UseCases.Api.Server
{
	using System.Collections.Generic;
	using System.Linq;
	using App.Gateways.Server;
	using Entities;

	public class VelvovexErrorException : System.Exception
	{
		/// <summary>
		/// Static: each new exception replaces the list seen by all earlier instances.
		/// </summary>
		public static List<VelvovexError> ErrorsList;

		public VelvovexErrorException(IEnumerable<VelvovexError> errors)
		{
			ErrorsList = errors.ToList();
		}

		/// <summary>
		/// Messages are concatenated without separators.
		/// </summary>
		public override string Message => ErrorsList.Select(error => error.Message).Aggregate(string.Concat);

		/// <summary>
		/// First and FirstCode require at least one error.
		/// </summary>
		public string FirstMessage => ErrorsList.First().Message;

		public ErrorCode FirstCode => (ErrorCode)ErrorsList.First().Code;
    }
}
