/*
 * Tests the robot model's own properties on the shared Fixture.Robot. Some are kept in the
 * registry under Fixture.Key, such as the name. Others are written to or read from controller
 * variables, such as serial number, runtime, transformation names, mode, drives and overrides.
 * Change events are checked by subscribing, changing a variable and waiting with Fixture.Until.
 * Fresh RobotImpl instances are used for GetService and disposal. JoinsARunningObservation is
 * shared with the panel and variable tests to tell whether a variable is still being observed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.IOControl;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.KRCModel.Robot.Movement;
using BelneVel.KRCModel.Robot.PowerManagement;
using BelneVel.KRCModel.Robot.Variables;
using Microsoft.Win32;
using Xunit;

namespace KRC.Tests
{
	public class RobotTests
	{
		private readonly IRobot robot = Fixture.Robot;

		[Fact]
		public void NameDefaultsAndIsTakenOverFromTheVersionKey()
		{
			// Opened anew at each step: under Mono, closing a key, as the model does, also ends every
			// other handle to it.
			Func<RegistryKey> root = delegate { return Registry.LocalMachine.CreateSubKey(Fixture.Key); };
			// Clearing RobotData's value and the whole Version key leaves no stored name, so the
			// model must fall back to "RName" and write it back to RobotData.
			root().CreateSubKey("RobotData").DeleteValue("RobotName", false);
			root().DeleteSubKeyTree("Version", false);
			Assert.Equal("RName", robot.Name);
			Assert.Equal("RName", root().OpenSubKey("RobotData").GetValue("RobotName"));

			// DeleteValue without false would throw if the value were missing; the default written
			// above makes sure it exists.
			root().CreateSubKey("RobotData").DeleteValue("RobotName");
			root().CreateSubKey("Version").SetValue("RobotName", "Versioned");
			Assert.Equal("Versioned", robot.Name);
			// A name found under Version is taken over: it is removed there and stored under
			// RobotData.
			Assert.Null(root().OpenSubKey("Version").GetValue("RobotName"));
			Assert.Equal("Versioned", root().OpenSubKey("RobotData").GetValue("RobotName"));
		}

		[Fact]
		public void SettingTheNameStoresItAndTellsOldAndNewName()
		{
			// Set before subscribing, so "First" is the old name for both expected entries.
			robot.Name = "First";
			List<string> seen = new List<string>();
			RobotNameChangedEventHandler handler = delegate(object sender, RobotNameChangedEventArgs e) { seen.Add(e.OldName + ">" + e.NewName); };
			robot.RobotNameChanged += handler;
			robot.Name = "Second";
			robot.Name = "Second";
			robot.RobotNameChanged -= handler;

			// The expected list shows the subscriber is told the current name at once
			// ("First>First"), then the change ("First>Second"). The repeated "Second" tells
			// nothing.
			Assert.Equal(new[] { "First>First", "First>Second" }, seen);
			using (RegistryKey data = Registry.LocalMachine.OpenSubKey(Fixture.Key + "\\RobotData"))
				Assert.Equal("Second", data.GetValue("RobotName"));
		}

		[Fact]
		public void ColorChangesOnlyOnANewColor()
		{
			int changes = 0;
			EventHandler handler = delegate { changes++; };
			// Starting from Empty makes the first Navy a real change and the second one a repeat,
			// so exactly one event is expected.
			robot.Color = Color.Empty;
			robot.RobotColorChanged += handler;
			robot.Color = Color.Navy;
			robot.Color = Color.Navy;
			robot.RobotColorChanged -= handler;

			Assert.Equal(Color.Navy, robot.Color);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void SerialNumberAndRuntimeGoToTheControllerAndTheirBackups()
		{
			robot.SerialNumber = "4711";
			// The serial number goes to $KR_SERIALNO and is also expected in SerialNumberBackUp.
			Assert.Equal("4711", Fixture.Get("$KR_SERIALNO"));
			Assert.Equal("4711", robot.SerialNumber);
			Assert.Equal("4711", robot.SerialNumberBackUp);

			// Writing the runtime fills the $SERVOPARA fields checked below, but reading it comes
			// from $ROBRUNTIME. So 1234 is written and 815 is read back.
			robot.Runtime = 1234;
			Assert.Equal("\"PI\"", Fixture.Get("$SERVOPARA.VAL_TYPE[]"));
			Assert.Equal("1", Fixture.Get("$SERVOPARA.R_AXIS"));
			Assert.Equal("496", Fixture.Get("$SERVOPARA.VAL_INDEX"));
			Assert.Equal("1234", Fixture.Get("$SERVOPARA.VALUE_I"));
			Fixture.Set("$ROBRUNTIME", 815);
			Assert.Equal(815, robot.Runtime);

			robot.RuntimeBackUp = 42;
			Assert.Equal(42, robot.RuntimeBackUp);
		}

		[Fact]
		public void TransformationNamesAndKernelInfoAreKrlStrings()
		{
			// String properties are stored on the controller in double quotes and returned without
			// them.
			robot.TransformationName = "TRAFO_A";
			Assert.Equal("\"TRAFO_A\"", Fixture.Get("$ROBTRAFO[]"));
			Assert.Equal("TRAFO_A", robot.TransformationName);

			Fixture.Set("$TRAFONAME[]", "\"MADA_B\"");
			Fixture.Set("$RCV_INFO[]", "\"RDC 2\"");
			Assert.Equal("MADA_B", robot.TransformationNameMADA);
			Assert.Equal("RDC 2", robot.KernelSystemInfo);
		}

		[Fact]
		public void ModeOperationIsReadWrittenAndObserved()
		{
			foreach (OperationModes mode in new[] { OperationModes.T1, OperationModes.T2, OperationModes.Aut, OperationModes.AutEx })
			{
				robot.ModeOperation = mode;
				Assert.Equal(mode, robot.ModeOperation);
			}
			// After the loop the last mode written was AutEx, which is stored as "#EX".
			Assert.Equal("#EX", Fixture.Get("$MODE_OP"));
			// Lower-case "#t1" is not recognised and reads as Unknown. Writing Unknown stores
			// "#INV".
			Fixture.Set("$MODE_OP", "#t1");
			Assert.Equal(OperationModes.Unknown, robot.ModeOperation);
			robot.ModeOperation = OperationModes.Unknown;
			Assert.Equal("#INV", Fixture.Get("$MODE_OP"));

			OperationModes seen = OperationModes.Unknown;
			ModeOperationChangedEventHandler handler = delegate(object sender, ModeOperationChangedEventArgs e) { seen = e.NewModeOp; };
			robot.ModeOperationChanged += handler;
			Fixture.Set("$MODE_OP", "#T2");
			bool told = Fixture.Until(delegate { return seen == OperationModes.T2; });
			robot.ModeOperationChanged -= handler;
			Assert.True(told);
		}

		[Fact]
		public void DriveStateAndPrecisionFollowTheController()
		{
			Fixture.Set("$PERI_RDY", "FALSE");
			Assert.False(robot.DrivesReady);
			bool seen = false;
			DriveStateChangedEventHandler handler = delegate(object sender, DriveStateChangedEventArgs e) { seen = e.NewDriveState; };
			robot.DriveStateChanged += handler;
			Fixture.Set("$PERI_RDY", "TRUE");
			bool told = Fixture.Until(delegate { return seen; });
			robot.DriveStateChanged -= handler;
			Assert.True(told);
			Assert.True(robot.DrivesReady);

			Fixture.Set("$ABS_ACCUR", "TRUE");
			Assert.True(robot.IsPrecisionRobot);
		}

		[Fact]
		public void OverridesAndJogModeAreObserved()
		{
			int program = 0, jog = 0, jogModeChanges = 0;
			OverrideChangedEventHandler onProgram = delegate(object sender, OverrideChangedEventArgs e) { program = e.NewOverride; };
			OverrideChangedEventHandler onJog = delegate(object sender, OverrideChangedEventArgs e) { jog = e.NewOverride; };
			EventHandler onJogMode = delegate { jogModeChanges++; };
			robot.OverrideChanged += onProgram;
			robot.JogOverrideChanged += onJog;
			robot.ManualJogModeChanged += onJogMode;
			Fixture.Set("$OV_PRO", 42);
			Fixture.Set("$OV_JOG", 7);
			bool told = Fixture.Until(delegate { return program == 42 && jog == 7; });
			// Disabled twice, then JointJog, must give two events: the repeated Disabled is not
			// told. This relies on the other tests leaving JointJog as the current mode.
			robot.ManualJogMode = ManualJogModes.Disabled;
			robot.ManualJogMode = ManualJogModes.Disabled;
			robot.ManualJogMode = ManualJogModes.JointJog;
			robot.OverrideChanged -= onProgram;
			robot.JogOverrideChanged -= onJog;
			robot.ManualJogModeChanged -= onJogMode;

			Assert.True(told);
			Assert.Equal(42, robot.Override);
			Assert.Equal(7, robot.JogOverride);
			Assert.Equal(2, jogModeChanges);
		}

		[Fact]
		public void GetServiceHandsOutEachSubsystem()
		{
			// A new RobotImpl with a null argument must still create its subsystems, and
			// GetService must hand out the same instances as the properties.
			RobotImpl fresh = new RobotImpl(null);
			IRobot other = fresh;
			Assert.Same(fresh.GetService(typeof(IInterpreters)), other.Interpreters);
			Assert.Same(fresh.GetService(typeof(IKRLVariables)), other.KRLVariables);
			Assert.Same(fresh.GetService(typeof(IIOControl)), other.IOControl);
			Assert.Same(fresh.GetService(typeof(IPowerManagement)), other.PowerManagement);
			Assert.Same(fresh.GetService(typeof(IKcp)), other.Kcp);
			Assert.Same(fresh.GetService(typeof(IMovement)), other.Movement);
			Assert.NotNull(other.Interpreters);
		}

		[Fact]
		public void DisposingTheRobotEndsItsObservations()
		{
			// Subscriptions on a fresh robot start observations of these four variables. The
			// checks below go through Fixture.Robot's variables and expect none of them still
			// running after Dispose.
			IRobot other = new RobotImpl(null);
			ModeOperationChangedEventHandler handler = delegate { };
			other.ModeOperationChanged += handler;
			other.Interpreters[InterpreterTypes.Robot].ProgramStateChanged += delegate { };
			other.IOControl.DriverUsedChanged += delegate { };
			other.PowerManagement.PowerFailChanged += delegate { };
			((IDisposable)other).Dispose();

			Assert.False(JoinsARunningObservation("$MODE_OP"));
			Assert.False(JoinsARunningObservation("$PRO_STATE1"));
			Assert.False(JoinsARunningObservation("$BUS_USED"));
			Assert.False(JoinsARunningObservation("$POWER_FAIL"));
		}

		/// <summary>
		/// A subscriber that joins a running observation is told its value at once, on its own
		/// thread; a new observation answers later from its timer.
		/// </summary>
		internal static bool JoinsARunningObservation(string name)
		{
			bool told = false;
			int thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			VariableInfo variable = Fixture.Robot.KRLVariables[name];
			// Only a call on the subscribing thread counts, so an answer a timer sends later
			// leaves told false. With |= a true value can never be cleared.
			EventHandler handler = delegate { told |= System.Threading.Thread.CurrentThread.ManagedThreadId == thread; };
			variable.Changed += handler;
			// Read right after subscribing, before any later timer answer can count. The handler
			// is then removed, so the helper leaves no subscription behind.
			bool joined = told;
			variable.Changed -= handler;
			return joined;
		}
	}
}
