/*
 * Checks the robot model's teach pendant and motion parts against the shared Controller. The
 * connection flag and the display values are read from and written to controller variables. Key
 * presses and releases reach the controller as recorded commands, and only presses are logged. A
 * refused start becomes a message of the root model, and motions send KRL statements.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.KRCModel.Robot.Movement;
using PrimaryInterOp.Cross3Krc;
using Xunit;

namespace KRC.Tests
{
	public class KcpMovementTests
	{
		/// <summary>
		/// A root model as the library's caller hands it in.
		/// </summary>
		private class Model : ModelElementImpl, IKRCModel
		{
			/// <summary>
			/// Collects the messages the robot model adds to its root, so a test can inspect them.
			/// </summary>
			private readonly ArrayList messages = new ArrayList();

			public Model() : base(null)
			{
			}

			public IList Messages { get { return this.messages; } }
		}

		private readonly IKcp kcp = Fixture.Robot.Kcp;

		private static string LastCommand
		{
			get { return (string)Controller.Commands[Controller.Commands.Count - 1]; }
		}

		[Fact]
		public void ConnectedFollowsKcpConnect()
		{
			Fixture.Set("$KCP_CONNECT", "FALSE");
			// The flag is read when asked, so it follows the variable without any wait.
			Assert.False(kcp.Connected);
			Fixture.Set("$KCP_CONNECT", "TRUE");
			Assert.True(kcp.Connected);
		}

		[Fact]
		public void BrightnessAndContrastAreWrittenAndReadBack()
		{
			kcp.Brightness = 12;
			kcp.Contrast = 3;
			Assert.Equal("12", Fixture.Get("$PHGBRIGHT"));
			Assert.Equal("3", Fixture.Get("$PHGCONT"));
			Assert.Equal(12, kcp.Brightness);
			Assert.Equal(3, kcp.Contrast);
		}

		[Fact]
		public void StartAndStopKeysReachTheControllerAndThePressesTheLogbook()
		{
			Fixture.Robot.Interpreters.Select("Keys", "", false);
			string logbook = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "KcpKeys.log");
			// The logbook may already hold lines from earlier runs, so only the lines written
			// after this count are checked.
			int logged = File.Exists(logbook) ? File.ReadAllLines(logbook).Length : 0;

			kcp.Keys.StartPlus(false);
			Assert.Equal("Start ikInterpreter + pressed", LastCommand);
			Assert.Equal(ProStates.ACTIVE, Fixture.Robot.Interpreters[InterpreterTypes.INTERPRETER].ProgramState);
			kcp.Keys.StartPlus(true);
			Assert.Equal("Start ikInterpreter + released", LastCommand);
			kcp.Keys.StartMinus(false);
			Assert.Equal("Start ikInterpreter - pressed", LastCommand);
			kcp.Keys.Stop(false);
			kcp.Keys.Stop(true);
			Assert.Equal(ProStates.STOP, Fixture.Robot.Interpreters[InterpreterTypes.INTERPRETER].ProgramState);

			string[] lines = File.ReadAllLines(logbook);
			// Only the three presses add lines (StartPlus, StartMinus and Stop); the releases of
			// Start and Stop add none.
			Assert.Equal(logged + 3, lines.Length);
			Assert.Contains("\tLogStartPlus\t", lines[logged]);
			Assert.Contains("\tLogStartMinus\t", lines[logged + 1]);
			Assert.Contains("\tCAT_KCP_KEY\t3\tHardKey\tLogStop\t", lines[logged + 2]);
		}

		[Fact]
		public void ARefusedStartReachesTheModelsMessages()
		{
			Fixture.Robot.Interpreters[InterpreterTypes.INTERPRETER].Cancel();
			Model model = new Model();
			IRobot robot = new RobotImpl(model);
			// With no program selected, the controller refuses the start, and the model turns the
			// refusal into a message in model.Messages.
			robot.Kcp.Keys.StartPlus(false);

			MessageData message = (MessageData)Assert.Single(model.Messages);
			Assert.Equal(Controller.NoProgramSelected, message.Number);
		}

		[Fact]
		public void MoveKeysReachTheControllerWithTheirArguments()
		{
			kcp.Keys.MoveKey(2, true, 5, false);
			// The recorded text is the axis, the direction sign, the key, and on or off taken from
			// the last argument.
			Assert.Equal("Move 2 + 5 on", LastCommand);
			kcp.Keys.Move6D(true);
			Assert.Equal("Move6D off", LastCommand);
		}

		[Fact]
		public void MotionsSendTheKrlStatementOfTheirPosition()
		{
			IMovement movement = Fixture.Robot.Movement;
			E6Axis axes = new E6Axis();
			axes.A1 = 10.5;
			axes.E6 = -1;
			Frame frame = new Frame();
			frame.X = 100.25;
			frame.C = 90;
			// All twelve components appear, and those not set show 0.
			const string AxesText = "{E6AXIS: A1 10.5, A2 0, A3 0, A4 0, A5 0, A6 0, E1 0, E2 0, E3 0, E4 0, E5 0, E6 -1}";
			const string FrameText = "{FRAME: X 100.25, Y 0, Z 0, A 0, B 0, C 90}";

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German formatting would write a decimal comma, while the expected texts use points,
			// so positions must be formatted regardless of the current culture. The old culture is
			// restored in finally.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			int start = Controller.Commands.Count;
			try
			{
				movement.Ptp(axes);
				movement.Lin(axes);
				movement.PtpRel(axes);
				movement.LinRel(axes);
				movement.Ptp(frame);
				movement.Lin(frame);
				movement.PtpRel(frame);
				movement.LinRel(frame);
				// Text positions are sent exactly as given, behind the keyword and a space.
				movement.Ptp("{A1 5}");
				movement.Lin("{X 1}");
				movement.PtpRel("{A1 5}");
				movement.LinRel("{X 1}");
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(new[] { "PTP " + AxesText, "LIN " + AxesText, "PTP_REL " + AxesText, "LIN_REL " + AxesText,
				"PTP " + FrameText, "LIN " + FrameText, "PTP_REL " + FrameText, "LIN_REL " + FrameText,
				"PTP {A1 5}", "LIN {X 1}", "PTP_REL {A1 5}", "LIN_REL {X 1}" },
				Controller.Commands.GetRange(start, 12).ToArray(typeof(string)));
		}
	}
}
