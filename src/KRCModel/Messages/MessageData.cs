using System;

namespace BelneVel.KRCModel.Messages
{
	/// <summary>
	/// A message of the controller or the model: its number and key in a message module, with the
	/// parameters put into its text.
	/// </summary>
	public abstract class MessageData
	{
		public enum MessageTypes
		{
			Invariant,
			Quit,
			State,
			Hint,
			Wait,
			Dialog
		}

		public abstract MessageTypes Type { get; }
		public abstract string Source { get; }
		public abstract int Number { get; }
		public abstract string Module { get; }
		public abstract string Key { get; }
		public abstract string[] Parameters { get; }
		public abstract bool[] TranslateParameters { get; }
		public abstract DateTime Time { get; }

		public override string ToString()
		{
			return String.Format("{0} {1} {2}: {3}", this.Source, this.Number, this.Key, String.Join(", ", this.Parameters));
		}
	}
}
