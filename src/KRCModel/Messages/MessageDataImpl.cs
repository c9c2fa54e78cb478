/*
 * Holds one controller message as plain data. The first constructor takes every field as given,
 * and the second fills them from a controller TKMessage. The overriding properties return the
 * stored values unchanged, and no field changes after construction.
 */
using System;
using PrimaryInterOp.Cross3Krc;

namespace BelneVel.KRCModel.Messages
{
	public class MessageDataImpl : MessageData
	{
		/// <summary>
		/// When built from a TKMessage, the number is cast to MessageTypes without a check, so a
		/// number with no enum member is kept as it is.
		/// </summary>
		private readonly MessageTypes type;
		private readonly string source;
		private readonly int number;
		private readonly string module;
		private readonly string key;
		/// <summary>
		/// Both arrays are kept by reference, not copied, so a later change to the caller's array
		/// shows through Parameters and TranslateParameters.
		/// </summary>
		private readonly string[] parameters;
		/// <summary>
		/// From a TKMessage this is a new array of false values with one entry per parameter. A
		/// message whose Parameters is null makes that constructor throw a NullReferenceException
		/// when it reads Length.
		/// </summary>
		private readonly bool[] translateParameters;
		private readonly DateTime time;

		public MessageDataImpl(MessageTypes type, string source, int number, string module, string key,
			string[] parameters, bool[] translateParameters, DateTime time)
		{
			this.type = type;
			this.source = source;
			this.number = number;
			this.module = module;
			this.key = key;
			this.parameters = parameters;
			this.translateParameters = translateParameters;
			this.time = time;
		}

		/// <summary>
		/// A message as the controller reports it; its parameters are shown as they are.
		/// </summary>
		public MessageDataImpl(TKMessage message)
			: this((MessageTypes)message.Type, message.Source, message.Number, message.Module, message.Key,
				message.Parameters, new bool[message.Parameters.Length], message.Time)
		{
		}

		public override MessageTypes Type { get { return this.type; } }
		public override string Source { get { return this.source; } }
		public override int Number { get { return this.number; } }
		public override string Module { get { return this.module; } }
		public override string Key { get { return this.key; } }
		public override string[] Parameters { get { return this.parameters; } }
		public override bool[] TranslateParameters { get { return this.translateParameters; } }
		public override DateTime Time { get { return this.time; } }
	}
}
