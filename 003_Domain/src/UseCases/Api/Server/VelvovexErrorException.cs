namespace Domain.UseCases.Api.Server
{
	using System.Collections.Generic;
	using System.Linq;
	using App.Gateways.Server;
	using Entities;

	public class VelvovexErrorException : System.Exception
	{
		/// <summary>
		/// This exception's own errors.
		/// </summary>
		public List<VelvovexError> ErrorsList;

		public VelvovexErrorException(IEnumerable<VelvovexError> errors)
		{
			ErrorsList = errors.ToList();
		}

		/// <summary>
		/// Messages are concatenated without separators; no errors give an empty message.
		/// </summary>
		public override string Message => string.Concat(ErrorsList.Select(error => error.Message));

		/// <summary>
		/// First and FirstCode require at least one error.
		/// </summary>
		public string FirstMessage => ErrorsList.First().Message;

		public ErrorCode FirstCode => (ErrorCode)ErrorsList.First().Code;
    }
}
