/*
 * Tests the status-bar panels that RobotPanelProvider builds from a name and key/value parameters.
 * Each test sets controller variables or robot properties on the shared Fixture.Robot and checks
 * the panel's text, colours or icon. Because panels update from observations, most checks go
 * through Shows, which keeps refreshing until the condition holds. Tests that change shared robot
 * state set it back afterwards, so the other test classes still see the defaults they expect.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Threading;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCPanelProvider;
using BelneVel.KRCStatusBar;
using Xunit;

namespace KRC.Tests
{
	public class PanelTests
	{
		private readonly IRobot robot = Fixture.Robot;
		private readonly IPanelContentsProvider provider = new RobotPanelProvider();

		/// <summary>
		/// Builds the parameter collection from alternating keys and values, so an odd-length list
		/// throws at keysAndValues[i + 1]. For example ("interpreter", "submit") becomes
		/// parameter["interpreter"] = "submit". The result is whatever the provider returns, which
		/// may be null (see the last test).
		/// </summary>
		private PanelContents Panel(string name, params string[] keysAndValues)
		{
			NameValueCollection parameter = new NameValueCollection();
			for (int i = 0; i < keysAndValues.Length; i += 2)
				parameter[keysAndValues[i]] = keysAndValues[i + 1];
			return provider.GetPanelContents(name, parameter);
		}

		/// <summary>
		/// Refreshes the panel as the status bar does until it shows what is expected.
		/// </summary>
		private static bool Shows(PanelContents panel, Func<bool> expected)
		{
			// Shows returns Fixture.Until's answer instead of asserting, so each caller can wrap
			// it in Assert.True with its own message.
			return Fixture.Until(delegate { panel.Refresh(); return expected(); });
		}

		[Fact]
		public void ProStateShowsTheInterpreterByLetterAndItsStateByColour()
		{
			// The assert passes when the submit panel shows exactly "S" and the interpreter 2
			// panel shows nothing but E letters. For example "S" + "E".Replace("E", "") gives "S".
			using (PanelContents submit = Panel("ProState", "interpreter", "submit"))
			using (PanelContents expression = Panel("ProState", "interpreter", "2"))
				Assert.Equal("S", submit.Text + expression.Text.Replace("E", ""));

			// The lower-case "proState" must still find the panel. Without an interpreter
			// parameter it shows "R".
			using (PanelContents panel = Panel("proState"))
			{
				Assert.Equal("R", panel.Text);
				// Each pair is a controller state and the background colour it must produce;
				// #P_FREE must leave the colour Empty.
				foreach (object[] stateAndColour in new[] {
					new object[] { "#P_ACTIVE", Color.Lime }, new object[] { "#P_STOP", Color.Red },
					new object[] { "#P_RESET", Color.Yellow }, new object[] { "#P_END", Color.Black }, new object[] { "#P_FREE", Color.Empty } })
				{
					Fixture.Set("$PRO_STATE1", stateAndColour[0]);
					// The state name is the failure message, so a failure shows which state gave
					// the wrong colour.
					Assert.True(Shows(panel, delegate { return panel.BackgroundColor == (Color)stateAndColour[1]; }), (string)stateAndColour[0]);
				}
			}
		}

		[Fact]
		public void ProNameShowsTheSelectedProgram()
		{
			using (PanelContents panel = Panel("ProName"))
			{
				// The program is selected as "PanelProg" but the panel is expected to show it in
				// upper case.
				robot.Interpreters.Select("PanelProg", "", false);
				Assert.True(Shows(panel, delegate { return panel.Text == "PANELPROG"; }));
			}
		}

		[Fact]
		public void ProIPNameShowsThePointersModuleUntilTheProgramIsDeselected()
		{
			IInterpreter interpreter = robot.Interpreters[InterpreterTypes.Robot];
			ProStates state = ProStates.UNKNOWN;
			// The handler keeps only the latest state, so the check below needs the module name
			// and RESET at the same time.
			ProgramStateChangedEventHandler onState = delegate(object sender, ProgramStateChangedEventArgs e) { state = e.NewProState; };
			using (PanelContents panel = Panel("ProIPName"))
			{
				interpreter.ProgramStateChanged += onState;
				robot.Interpreters.Select("Pointed", "", false);
				Assert.True(Shows(panel, delegate { return panel.Text == "POINTED" && state == ProStates.RESET; }));
				// After Cancel the pointer's module name must clear to an empty string.
				interpreter.Cancel();
				Assert.True(Shows(panel, delegate { return panel.Text == ""; }));
				interpreter.ProgramStateChanged -= onState;
			}
		}

		[Fact]
		public void DriveStateIsGreenWhenTheDrivesAreReady()
		{
			using (PanelContents panel = Panel("DriveState"))
			{
				Fixture.Set("$PERI_RDY", "TRUE");
				Assert.True(Shows(panel, delegate { return panel.BackgroundColor == Color.Lime; }));
				Fixture.Set("$PERI_RDY", "FALSE");
				Assert.True(Shows(panel, delegate { return panel.BackgroundColor == Color.Red; }));
			}
		}

		[Fact]
		public void ModeOpShowsTheFormatsLabelAndTheT2Alarm()
		{
			// The five labels in the format map in order to T1, T2, Aut, AutEx and Unknown. With
			// flashRate 0 the T2 alarm is a steady red border on a red background.
			using (PanelContents panel = Panel("ModeOp", "format", "one;two;auto;ext;none", "alarm", "true", "flashRate", "0"))
			{
				foreach (object[] modeAndLabel in new[] {
					new object[] { OperationModes.T1, "one" }, new object[] { OperationModes.Aut, "auto" },
					new object[] { OperationModes.AutEx, "ext" }, new object[] { OperationModes.Unknown, "none" } })
				{
					robot.ModeOperation = (OperationModes)modeAndLabel[0];
					Assert.True(Shows(panel, delegate { return panel.Text == (string)modeAndLabel[1]; }), (string)modeAndLabel[1]);
					// Outside T2 the alarm must leave the border Empty.
					Assert.Equal(Color.Empty, panel.BorderColor);
				}
				robot.ModeOperation = OperationModes.T2;
				Assert.True(Shows(panel, delegate { return panel.Text == "two"; }));
				Assert.Equal(Color.Red, panel.BorderColor);
				Assert.Equal(Color.Red, panel.BackgroundColor);
			}

			// "too;few" has fewer labels than modes, so the panel is expected to fall back to
			// "T2". "1" must be accepted as a true alarm.
			using (PanelContents panel = Panel("ModeOp", "format", "too;few", "alarm", "1", "flashRate", "1"))
			{
				Assert.True(Shows(panel, delegate { return panel.Text == "T2"; }));
				Color border = panel.BorderColor;
				// With flashRate 1, the border must differ after a 5 ms sleep and a refresh, and
				// must never match the background.
				Thread.Sleep(5);
				panel.Refresh();
				Assert.NotEqual(border, panel.BorderColor);
				Assert.NotEqual(panel.BorderColor, panel.BackgroundColor);
			}
			// Puts back T1 because other tests share this robot.
			robot.ModeOperation = OperationModes.T1;
		}

		[Fact]
		public void OverrideShowsJogOrProgramOverrideByMode()
		{
			Fixture.Set("$OV_JOG", 15);
			Fixture.Set("$OV_PRO", 60);
			robot.ManualJogMode = ManualJogModes.JointJog;
			int jogOverride = 0, programOverride = 0;
			OverrideChangedEventHandler onJog = delegate(object sender, OverrideChangedEventArgs e) { jogOverride = e.NewOverride; };
			OverrideChangedEventHandler onProgram = delegate(object sender, OverrideChangedEventArgs e) { programOverride = e.NewOverride; };
			// The jog panel uses its own format. The program panel has none and is expected to
			// give "POV=60%". Mode names are accepted in any case.
			using (PanelContents jog = Panel("Override", "mode", "jog", "format", "J{0}"))
			using (PanelContents program = Panel("Override", "mode", "PROG"))
			{
				Assert.True(Shows(jog, delegate { return jog.Text == "J15"; }));
				Assert.True(Shows(program, delegate { return program.Text == "POV=60%"; }));
				// Made while both overrides are observed, the auto panel is told both at once, jog first.
				using (PanelContents auto = Panel("Override", "format", "jog {0};prog {0}"))
				{
					auto.Refresh();
					Assert.Equal("jog 15", auto.Text);
					// The robot's own override events are waited on so both new values have
					// reached the observations before the auto panel is refreshed.
					robot.JogOverrideChanged += onJog;
					robot.OverrideChanged += onProgram;
					Fixture.Set("$OV_JOG", 25);
					bool jogTold = Fixture.Until(delegate { return jogOverride == 25; });
					Fixture.Set("$OV_PRO", 70);
					bool programTold = Fixture.Until(delegate { return programOverride == 70; });
					robot.JogOverrideChanged -= onJog;
					robot.OverrideChanged -= onProgram;
					Assert.True(jogTold && programTold);
					auto.Refresh();
					Assert.Equal("jog 25", auto.Text);
					// With jogging disabled, the auto panel switches to the second part of its
					// format.
					robot.ManualJogMode = ManualJogModes.Disabled;
					auto.Refresh();
					Assert.Equal("prog 70", auto.Text);
				}
			}
			robot.ManualJogMode = ManualJogModes.JointJog;
		}

		[Fact]
		public void RobotNameShowsTheNameOnTheRobotsColour()
		{
			// Navy must give a white foreground and Yellow a black one, so the text contrasts with
			// the robot's colour.
			robot.Name = "PanelBot";
			robot.Color = Color.Navy;
			using (PanelContents panel = Panel("RobotName"))
			{
				panel.Refresh();
				Assert.Equal("PanelBot", panel.Text);
				Assert.Equal(Color.Navy, panel.BackgroundColor);
				Assert.Equal(Color.White, panel.ForegroundColor);

				robot.Name = "Renamed";
				robot.Color = Color.Yellow;
				panel.Refresh();
				Assert.Equal("Renamed", panel.Text);
				Assert.Equal(Color.Black, panel.ForegroundColor);
			}
			// Clears the colour so RobotTests.ColorChangesOnlyOnANewColor starts from Empty.
			robot.Color = Color.Empty;
		}

		[Fact]
		public void CurrentToolShowsToolBaseOrExternalAxisWithItsIcon()
		{
			Fixture.Set("$ACT_TOOL", 0);
			Fixture.Set("$ACT_BASE", 0);
			Fixture.Set("$ACT_EX_AX", 0);
			// The panel is not in a using block: it is disposed explicitly so the check after
			// Dispose runs once it is gone.
			PanelContents panel = Panel("CurrentTool", "format", "T:{0}");
			// With tool, base and external axis all 0, no icon is expected.
			Assert.True(Shows(panel, delegate { return panel.Text == "T:0" && panel.Icon == null; }));
			Fixture.Set("$ACT_BASE", 4);
			Assert.True(Shows(panel, delegate { return panel.Text == "T:4" && panel.Icon != null; }));
			// In #TCP mode the tool number replaces the base number in the text.
			Fixture.Set("$IPO_MODE", "#TCP");
			Fixture.Set("$ACT_TOOL", 3);
			Assert.True(Shows(panel, delegate { return panel.Text == "T:3"; }));
			Icon toolIcon = panel.Icon;
			// An external axis changes only the icon; the text stays the tool number.
			Fixture.Set("$ACT_EX_AX", 2);
			Assert.True(Shows(panel, delegate { return panel.Icon != toolIcon; }));
			Assert.NotNull(panel.Icon);
			Assert.Equal("T:3", panel.Text);
			panel.Dispose();

			// After disposal, subscribing to $ACT_TOOL must not join a running observation.
			Assert.False(RobotTests.JoinsARunningObservation("$ACT_TOOL"));
		}

		[Fact]
		public void AnUnknownNameOrAnUnparsableParameterGivesNull()
		{
			// "Speed" is no known panel, and "fast" cannot be parsed as a flash rate; both give
			// null rather than an exception.
			Assert.Null(Panel("Speed"));
			Assert.Null(Panel("ModeOp", "flashRate", "fast"));
		}
	}
}
