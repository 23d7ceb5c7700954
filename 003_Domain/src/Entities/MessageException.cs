/*
 * An exception whose Message is a server error's text or a localized string. The text is resolved
 * once in the constructor, so a later language change does not alter it.
 */
using System;
using App.Gateways.Server;

namespace Domain.Entities
{
	public class MessageException : Exception
	{
		public override string Message { get; }

		public MessageException(VelvovexError error)
		{
			Message = error.Message;
		}

		public MessageException(R message)
		{
			Message = message.Localized();
        }

		public MessageException(R message, params object[] args) 
		{
			Message = message.Localized(args);
		}
	}
}
