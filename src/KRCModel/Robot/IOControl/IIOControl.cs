using System;

namespace BelneVel.KRCModel.Robot.IOControl
{
	/// <summary>
	/// The IO drivers of the controller.
	/// </summary>
	public interface IIOControl
	{
		void Reload();
		void Restart(int driver);
		void SnapShot();
		void ReconfigMotionDriver();
		void SerialReset();
		bool SerialLoggingState { get; set; }
		event EventHandler SerialLoggingStateChanged;
		/// <summary>One entry per driver: true where $BUS_USED has its bit set.</summary>
		bool[] DriverUsed { get; }
		event DriverUsedChangedEventHandler DriverUsedChanged;
		/// <summary>One entry per driver: true where $BUS_STATE has its bit set.</summary>
		bool[] DriverState { get; }
		event DriverStateChangedEventHandler DriverStateChanged;
	}

	public delegate void DriverUsedChangedEventHandler(object sender, DriverUsedChangedEventArgs e);

	public class DriverUsedChangedEventArgs : EventArgs
	{
		public readonly bool[] NewDriverUsed;

		public DriverUsedChangedEventArgs(bool[] newDriverUsed)
		{
			this.NewDriverUsed = newDriverUsed;
		}
	}

	public delegate void DriverStateChangedEventHandler(object sender, DriverStateChangedEventArgs e);

	public class DriverStateChangedEventArgs : EventArgs
	{
		public readonly bool[] NewDriverState;

		public DriverStateChangedEventArgs(bool[] newDriverState)
		{
			this.NewDriverState = newDriverState;
		}
	}
}
