/*
 * Checks the robot model's I/O control and power management against the shared Controller. It
 * looks at the commands that reach the controller, the values the model keeps, and the change
 * events. Several tests build a fresh RobotImpl to see what a new model reads or writes when it is
 * created. Events are awaited with Fixture.Until before the handler is removed.
 */
using System;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.IOControl;
using BelneVel.KRCModel.Robot.PowerManagement;
using PrimaryInterOp.Cross3Krc;
using Xunit;

namespace KRC.Tests
{
	public class IOPowerTests
	{
		private readonly IIOControl io = Fixture.Robot.IOControl;
		private readonly IPowerManagement power = Fixture.Robot.PowerManagement;

		/// <summary>
		/// Returns only the commands recorded from index start on, so a test that saves
		/// Commands.Count first sees just its own calls.
		/// </summary>
		private static string[] CommandsSince(int start)
		{
			return (string[])Controller.Commands.GetRange(start, Controller.Commands.Count - start).ToArray(typeof(string));
		}

		[Fact]
		public void IOCommandsReachTheController()
		{
			int start = Controller.Commands.Count;
			io.Reload();
			io.Restart(3);
			io.SnapShot();
			io.ReconfigMotionDriver();
			io.SerialReset();
			// Each entry is the I/O command, the driver and the value. Commands that address no
			// single driver pass -1, and Restart(3) carries driver 3.
			Assert.Equal(new[] { "IoControl ikioReload -1 0", "IoControl ikioStartDriver 3 0", "IoControl ikioSnapShot -1 0",
				"IoControl ikioReconfMotionDriver -1 0", "IoControl ikioResetSerial -1 0" }, CommandsSince(start));

			// Driver 32 lies above 31, so the controller refuses it and the model raises a
			// KRCException whose message number is InvalidDriver.
			KRCException refused = Assert.Throws<KRCException>(delegate { io.Restart(32); });
			Assert.Equal(Controller.InvalidDriver, refused.MessageData.Number);
		}

		[Fact]
		public void SerialLoggingStartsOffAndTellsOnlyRealChanges()
		{
			Controller.SerialLogging = true;
			// Creating a model is expected to switch serial logging off, even though the test
			// turned it on just before.
			IIOControl fresh = ((IRobot)new RobotImpl(null)).IOControl;
			Assert.False(Controller.SerialLogging);

			int changes = 0;
			fresh.SerialLoggingStateChanged += delegate { changes++; };
			fresh.SerialLoggingState = true;
			Assert.True(Controller.SerialLogging);
			// Setting the same state again gives no event, so the two changes counted are the
			// switch to true and the switch to false.
			fresh.SerialLoggingState = true;
			fresh.SerialLoggingState = false;
			Assert.False(Controller.SerialLogging);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void DriversAreTheBitsOfBusUsedAndBusState()
		{
			bool[] used = null, state = null;
			DriverUsedChangedEventHandler onUsed = delegate(object sender, DriverUsedChangedEventArgs e) { used = e.NewDriverUsed; };
			DriverStateChangedEventHandler onState = delegate(object sender, DriverStateChangedEventArgs e) { state = e.NewDriverState; };
			io.DriverUsedChanged += onUsed;
			io.DriverStateChanged += onState;
			// 5 is binary 101, so drivers 0 and 2 are used and drivers 1 and 3 are not.
			Fixture.Set("$BUS_USED", 5);
			// 2147483648 is 2 to the 31st power, so of the 32 driver states only number 31 is set.
			Fixture.Set("$BUS_STATE", 2147483648u);
			bool told = Fixture.Until(delegate { return used != null && used[2] && state != null && state[31]; });
			io.DriverUsedChanged -= onUsed;
			io.DriverStateChanged -= onState;

			Assert.True(told);
			Assert.Equal(new[] { true, false, true, false }, new[] { used[0], used[1], used[2], used[3] });
			Assert.Equal(32, io.DriverUsed.Length);
			Assert.True(io.DriverUsed[0]);
			Assert.False(io.DriverState[30]);
			Assert.True(io.DriverState[31]);

			// Read with no subscriber, the drivers follow the controller.
			Fixture.Set("$BUS_USED", 2);
			Assert.Equal(new[] { false, true, false }, new[] { io.DriverUsed[0], io.DriverUsed[1], io.DriverUsed[2] });
		}

		[Fact]
		public void StartTypeAndRebootAreKeptByTheController()
		{
			power.StartType = PowerStartTypes.Cold;
			IPowerManagement fresh = ((IRobot)new RobotImpl(null)).PowerManagement;
			Assert.Equal(PowerStartTypes.Cold, fresh.DefaultStartType);

			int changes = 0;
			power.StartTypeChanged += delegate { changes++; };
			power.StartType = PowerStartTypes.Warm;
			power.StartType = PowerStartTypes.Warm;
			Assert.Equal(PowerStartTypes.Warm, power.StartType);
			// The fresh model read Cold as its default when it was created, and it keeps that
			// although the start type is now Warm.
			Assert.Equal(PowerStartTypes.Cold, fresh.DefaultStartType);
			// Unkown is expected to put Cold back on the controller. Together with the first Warm
			// that makes two changes; the repeated Warm counts for none.
			power.StartType = PowerStartTypes.Unkown;
			Assert.Equal(PowerStartTypes.Cold, Controller.StartType);
			Assert.Equal(2, changes);

			power.Reboot = true;
			Assert.True(Controller.Reboot);
			Assert.True(power.Reboot);
			Assert.Equal(PowerStartTypes.Cold, power.StartType);
			// Reboot is put back because the other tests use the same controller.
			power.Reboot = false;
		}

		[Fact]
		public void PowerOffDelayTimeKeepsItsFirstValueAsDefault()
		{
			Fixture.Set("$POWEROFF_DELAYTIME", 5);
			IPowerManagement fresh = ((IRobot)new RobotImpl(null)).PowerManagement;
			int seen = 0;
			fresh.PowerOffDelayTimeChanged += delegate(object sender, PowerOffDelayTimeChangedEventArgs e) { seen = e.NewPowerOffDelayTime; };
			fresh.PowerOffDelayTime = 20;
			bool told = Fixture.Until(delegate { return seen == 20; });
			fresh.PowerOffDelayTime = 30;

			Assert.True(told);
			Assert.Equal(30, fresh.PowerOffDelayTime);
			// The default stays the 5 present when the model was created, not a value written
			// later.
			Assert.Equal(5, fresh.DefaultPowerOffDelayTime);
		}

		[Fact]
		public void PowerFailIsObserved()
		{
			Fixture.Set("$POWER_FAIL", "FALSE");
			bool seen = false;
			PowerFailChangedEventHandler handler = delegate(object sender, PowerFailChangedEventArgs e) { seen = e.NewPowerFail; };
			power.PowerFailChanged += handler;
			Fixture.Set("$POWER_FAIL", "TRUE");
			bool told = Fixture.Until(delegate { return seen; });
			power.PowerFailChanged -= handler;
			bool fail = power.PowerFail;
			// $POWER_FAIL is put back to FALSE so that later tests on the same controller see no
			// power failure.
			Fixture.Set("$POWER_FAIL", "FALSE");

			Assert.True(told);
			Assert.True(fail);
		}

		[Fact]
		public void ShutDownGoesToTheControllerUnlessThePowerFailed()
		{
			power.StartType = PowerStartTypes.Warm;
			int start = Controller.Commands.Count;
			power.ShutDown();
			Assert.Equal(new[] { "Shutdown Warm False" }, CommandsSince(start));

			Fixture.Set("$POWER_FAIL", "TRUE");
			// While the power has failed, ShutDown(true) is expected to leave the reboot flag true
			// on the controller but to send no shutdown command.
			power.ShutDown(true);
			Fixture.Set("$POWER_FAIL", "FALSE");
			Assert.True(Controller.Reboot);
			Assert.Empty(CommandsSince(start + 1));
			power.ShutDown(false);
			// ShutDown(false) clears the reboot flag again, so the command shows Warm and False.
			Assert.Equal(new[] { "Shutdown Warm False" }, CommandsSince(start + 1));
		}
	}
}
