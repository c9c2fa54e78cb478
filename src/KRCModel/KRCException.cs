using System;
using BelneVel.KRCModel.Messages;

namespace BelneVel.KRCModel
{
	/// <summary>
	/// An error of the controller or the model, described by its message.
	/// </summary>
	public class KRCException : Exception
	{
		private readonly MessageData messageData;

		public KRCException(MessageData messageData) : base(messageData.ToString())
		{
			this.messageData = messageData;
		}

		public MessageData MessageData
		{
			get { return this.messageData; }
		}
	}
}
