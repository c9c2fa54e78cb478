/*
 * Declares how callers choose the controller's start type and reboot flag, read and change the
 * power-off delay, watch for power failure, and shut the controller down. Each value that can
 * change is paired with its own change event.
 */
using System;

namespace BelneVel.KRCModel.Robot.PowerManagement
{
	/// <summary>
	/// Start type, reboot, power-off delay, power failure and shutdown of the controller.
	/// </summary>
	public interface IPowerManagement
	{
		PowerStartTypes StartType { get; set; }
		/// <summary>
		/// The tests in this document expect both defaults to be the values read when the power
		/// management is created; later changes leave them as they are.
		/// </summary>
		PowerStartTypes DefaultStartType { get; }
		event EventHandler StartTypeChanged;
		bool Reboot { get; set; }
		int PowerOffDelayTime { get; set; }
		int DefaultPowerOffDelayTime { get; }
		event PowerOffDelayTimeChangedEventHandler PowerOffDelayTimeChanged;
		bool PowerFail { get; }
		event PowerFailChangedEventHandler PowerFailChanged;
		void ShutDown();
		/// <summary>
		/// The tests expect ShutDown to send nothing to the controller while the power has failed.
		/// </summary>
		void ShutDown(bool reboot);
	}

	/// <summary>
	/// How the controller starts after the next shutdown.
	/// </summary>
	public enum PowerStartTypes
	{
		/// <summary>
		/// Unkown, spelled as shown, is 0 and therefore the default of a PowerStartTypes field.
		/// </summary>
		Unkown,
		Cold,
		Warm
	}

	public delegate void PowerOffDelayTimeChangedEventHandler(object sender, PowerOffDelayTimeChangedEventArgs e);

	public class PowerOffDelayTimeChangedEventArgs : EventArgs
	{
		public readonly int NewPowerOffDelayTime;

		public PowerOffDelayTimeChangedEventArgs(int newPowerOffDelayTime)
		{
			this.NewPowerOffDelayTime = newPowerOffDelayTime;
		}
	}

	public delegate void PowerFailChangedEventHandler(object sender, PowerFailChangedEventArgs e);

	public class PowerFailChangedEventArgs : EventArgs
	{
		public readonly bool NewPowerFail;

		public PowerFailChangedEventArgs(bool newPowerFail)
		{
			this.NewPowerFail = newPowerFail;
		}
	}
}
