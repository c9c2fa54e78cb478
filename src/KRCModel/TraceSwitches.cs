using System.Diagnostics;

namespace BelneVel.KRCModel
{
	/// <summary>
	/// Trace switches of the model, set in the application's configuration file.
	/// </summary>
	public sealed class TraceSwitches
	{
		private TraceSwitches()
		{
		}

		public static readonly TraceSwitch General = new TraceSwitch("General", "General trace output of the KRC model");
	}
}
