/*
 * Checks the robot model's interpreters against the shared Controller: select, run and the state
 * commands, start holds, and program mode. It also checks how the program pointer and caller stack
 * are built from $PRO_IP and $RUNTIME_DATA text, both through the model's events and directly
 * through ProIPConverter.Parse. Events are awaited with Fixture.Until and unsubscribed afterwards.
 */
using System;
using System.Collections.Generic;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using PrimaryInterOp.Cross3Krc;
using Xunit;

namespace KRC.Tests
{
	public class InterpreterTests
	{
		private const string SubCalledFromMain = "{PRO_IP: NAME[] \"SUB.SRC\", SNR 5, NAME_C[] \"SUB.SRC\", SNR_C 5, I_EXECUTED FALSE, P_ARRIVED 2, P_NAME[] \"P1\""
			+ ", SI01 {CALL_STACK: NAME[] \"MAIN.SRC\", SNR 12, INT_FLAG FALSE}, SI02 {CALL_STACK: NAME[] \"SUB.SRC\", SNR 5, INT_FLAG TRUE}}";

		private readonly IInterpreters interpreters = Fixture.Robot.Interpreters;
		private readonly IInterpreter robotInterpreter = Fixture.Robot.Interpreters[InterpreterTypes.INTERPRETER];

		[Fact]
		public void SelectAndRunAreFollowedByNameAndState()
		{
			// Cancelling first clears any program another test left selected, so the next name
			// change is one to WELD.
			interpreters[InterpreterTypes.INTERPRETER].Cancel();
			List<string> names = new List<string>();
			List<ProStates> states = new List<ProStates>();
			// The handlers add to the lists under a lock because the predicates given to
			// Fixture.Until read the same lists.
			ProgramNameChangedEventHandler onName = delegate(object sender, ProgramNameChangedEventArgs e) { lock (names) names.Add(e.OldName + ">" + e.NewName); };
			ProgramStateChangedEventHandler onState = delegate(object sender, ProgramStateChangedEventArgs e) { lock (states) states.Add(e.NewProState); };
			robotInterpreter.ProgramNameChanged += onName;
			robotInterpreter.ProgramStateChanged += onState;

			interpreters.Select("/R1/Weld.src", "", false);
			// The test expects the path to be reduced to the upper-cased name without folder or
			// extension, and a freshly selected program to be in state RESET.
			Assert.Equal("WELD", robotInterpreter.ProgramName);
			Assert.Equal(ProStates.RESET, robotInterpreter.ProgramState);
			// Only the end of the change is checked, since the old name depends on what the
			// interpreter held before.
			bool selected = Fixture.Until(delegate { lock (names) return names.Exists(delegate(string change) { return change.EndsWith(">WELD"); }); });
			interpreters.Run("Glue", "", false);
			Assert.Equal("GLUE", robotInterpreter.ProgramName);
			bool running = Fixture.Until(delegate { lock (names) lock (states) return names.Contains("WELD>GLUE") && states.Contains(ProStates.ACTIVE); });
			robotInterpreter.ProgramNameChanged -= onName;
			robotInterpreter.ProgramStateChanged -= onState;

			Assert.True(selected);
			Assert.True(running);
			Assert.Equal(ProStates.ACTIVE, robotInterpreter.ProgramState);
		}

		[Fact]
		public void StartStopResetAndCancelSetTheProgramState()
		{
			IInterpreter submit = interpreters[InterpreterTypes.CONTINUOUS];
			// CONTINUOUS is interpreter 0, so its program name lives in $PRO_NAME0[]; setting it
			// gives Start a program to run.
			Fixture.Set("$PRO_NAME0[]", "\"SPS\"");
			submit.Start();
			Assert.Equal(ProStates.ACTIVE, submit.ProgramState);
			submit.Stop();
			Assert.Equal(ProStates.STOP, submit.ProgramState);
			submit.Reset();
			Assert.Equal(ProStates.RESET, submit.ProgramState);
			submit.Cancel();
			// Besides freeing the interpreter, Cancel writes an empty name to $PRO_NAME0[], so the
			// following Start is refused with NoProgramSelected.
			Assert.Equal(ProStates.FREE, submit.ProgramState);
			Assert.Equal("", submit.ProgramName);

			KRCException refused = Assert.Throws<KRCException>(delegate { submit.Start(); });
			Assert.Equal(Controller.NoProgramSelected, refused.MessageData.Number);
		}

		[Fact]
		public void DisableStartHoldsUntilEachHoldIsReleased()
		{
			interpreters.Select("Hold", "", false);
			interpreters.DisableStart(true, "Reset the IOs first");
			interpreters.DisableStart(true, "Reset the IOs first");
			// Holds are counted: two holds and one release still leave the start disabled. The
			// message given with the hold becomes the single parameter of the refusal.
			interpreters.DisableStart(false, "");
			KRCException refused = Assert.Throws<KRCException>(delegate { robotInterpreter.Start(); });
			Assert.Equal(Controller.StartDisabled, refused.MessageData.Number);
			Assert.Equal(new[] { "Reset the IOs first" }, refused.MessageData.Parameters);
			interpreters.DisableStart(false, "");
			robotInterpreter.Start();
			Assert.Equal(ProStates.ACTIVE, robotInterpreter.ProgramState);
		}

		[Fact]
		public void DisposingTheInterpretersReleasesTheirHolds()
		{
			IRobot other = new RobotImpl(null);
			// If Dispose did not release them, these two holds from a second model would block
			// every start on the shared controller.
			other.Interpreters.DisableStart(true, "held");
			other.Interpreters.DisableStart(true, "held");
			((IDisposable)other).Dispose();

			// The controller services are shared by all interpreters: the live ones keep them.
			interpreters.Select("Free", "", false);
			robotInterpreter.Start();
			Assert.Equal(ProStates.ACTIVE, robotInterpreter.ProgramState);
		}

		[Fact]
		public void ExecuteHandsTheCommandToTheController()
		{
			interpreters.Execute("$OUT[7]=TRUE");
			// The command is recorded unchanged after the word Execute.
			Assert.Equal("Execute $OUT[7]=TRUE", Controller.Commands[Controller.Commands.Count - 1]);
		}

		[Fact]
		public void ProgramModeIsReadWrittenAndObserved()
		{
			robotInterpreter.ProgramMode = ProModes.GO;
			ProModes seen = ProModes.UNKNOWN;
			ProgramModeChangedEventHandler handler = delegate(object sender, ProgramModeChangedEventArgs e) { seen = e.NewProMode; };
			robotInterpreter.ProgramModeChanged += handler;
			robotInterpreter.ProgramMode = ProModes.I_STEP;
			bool told = Fixture.Until(delegate { return seen == ProModes.I_STEP; });
			robotInterpreter.ProgramModeChanged -= handler;

			Assert.True(told);
			// I_STEP is written as #ISTEP into $PRO_MODE1, the variable of interpreter 1.
			Assert.Equal("#ISTEP", Fixture.Get("$PRO_MODE1"));
			Assert.Equal(ProModes.I_STEP, robotInterpreter.ProgramMode);
			// The KCP interpreter reports UNKNOWN for its program mode.
			Assert.Equal(ProModes.UNKNOWN, interpreters[InterpreterTypes.KCP].ProgramMode);
		}

		[Fact]
		public void ProgramPointerAndCallerStackFollowProIP()
		{
			ProIPChangedEventArgs seen = null;
			ProIPChangedEventHandler handler = delegate(object sender, ProIPChangedEventArgs e) { seen = e; };
			robotInterpreter.ProIPChanged += handler;
			Fixture.Set("$PRO_IP", SubCalledFromMain);
			bool told = Fixture.Until(delegate { return seen != null && seen.NewIP != null && seen.NewIP.LinePragma.Line == 5; });
			robotInterpreter.ProIPChanged -= handler;

			Assert.True(told);
			Assert.Equal(2, seen.NewCallerStack.Length);
			Assert.Equal(new KRLLinePragma("SUB.SRC", 5), robotInterpreter.ProIP.LinePragma);
			Assert.Equal(new KRLLinePragma("MAIN.SRC", 12), robotInterpreter.CallerStack[1].LinePragma);
		}

		[Fact]
		public void RuntimeErrorIsToldWithItsPointerAndResetByTheModel()
		{
			Fixture.Set("$PRO_IP", SubCalledFromMain);
			Fixture.Set("$RUNTIME_DATA1", "{RUNTIME_DATA: VISIBLE TRUE, NAME[] \"ERR.SRC\", SNR 9}");
			ProIPChangedEventArgs fromInterpreter = null, fromAll = null;
			object sender = null;
			ProIPChangedEventHandler onInterpreter = delegate(object s, ProIPChangedEventArgs e) { fromInterpreter = e; };
			ProIPChangedEventHandler onAll = delegate(object s, ProIPChangedEventArgs e) { sender = s; fromAll = e; };
			robotInterpreter.RuntimeError += onInterpreter;
			interpreters.RuntimeError += onAll;
			// Setting the flag raises RuntimeError on the interpreter and on the collection. The
			// wait also requires the flag to read FALSE again, which the model is expected to
			// write back after reporting the error.
			Fixture.Set("$RUNTIME_ERROR1", "TRUE");
			bool told = Fixture.Until(delegate { return fromInterpreter != null && fromAll != null && !bool.Parse(Fixture.Get("$RUNTIME_ERROR1")); });
			robotInterpreter.RuntimeError -= onInterpreter;
			interpreters.RuntimeError -= onAll;

			Assert.True(told);
			// The collection passes the reporting interpreter as sender, not itself.
			Assert.Same(robotInterpreter, sender);
			Assert.Equal(5, fromAll.NewIP.LinePragma.Line);
			Assert.Equal(new KRLLinePragma("ERR.SRC", 9), fromAll.NewCallerStack[0].LinePragma);
		}

		[Fact]
		public void LinkListNamesTheSelectedProgramsModules()
		{
			interpreters.Select("Weld", "", false);
			// The link list names the selected program's .SRC and .DAT modules in upper case.
			Assert.Equal(new[] { "WELD.SRC", "WELD.DAT" }, robotInterpreter.LinkList);
		}

		[Fact]
		public void IndexersServeTheStatusBarsNames()
		{
			// The status bar's names are aliases: Submit is 0, Robot is 1 and Expression is 2.
			// Interpreter 2 reports KCP as its type.
			Assert.Same(interpreters[0], interpreters[InterpreterTypes.Submit]);
			Assert.Same(interpreters[1], interpreters[InterpreterTypes.Robot]);
			Assert.Same(interpreters[2], interpreters[InterpreterTypes.Expression]);
			Assert.Equal(InterpreterTypes.KCP, interpreters[2].Type);
		}

		[Fact]
		public void ConverterPutsTheInnermostCallerFirst()
		{
			ProcessInstructionPointer pointer;
			CallerStackItem[] stack;
			ProIPConverter.Parse(SubCalledFromMain, out pointer, out stack);
			Assert.Equal(PathStates.OnPath, pointer.PathState);
			Assert.Equal("P1", pointer.PointName);
			Assert.Equal(2, stack.Length);
			Assert.Equal(new KRLLinePragma("SUB.SRC", 5), stack[0].LinePragma);
			Assert.True(stack[0].Visited);
			Assert.Equal(new KRLLinePragma("MAIN.SRC", 12), stack[1].LinePragma);
		}

		[Fact]
		public void ConverterPutsAPointerThatLeftTheCallerInFront()
		{
			ProcessInstructionPointer pointer;
			CallerStackItem[] stack;
			ProIPConverter.Parse(SubCalledFromMain.Replace("SNR 5, NAME_C", "SNR 7, NAME_C"), out pointer, out stack);
			Assert.Equal(3, stack.Length);
			Assert.Equal(new KRLLinePragma("SUB.SRC", 7), stack[0].LinePragma);
			Assert.Equal(new KRLLinePragma("SUB.SRC", 5), stack[1].LinePragma);
		}

		[Fact]
		public void ConverterAddsTheRuntimeEntryOnlyWhereItDiffers()
		{
			const string noCaller = "{PRO_IP: NAME[] \"MAIN.SRC\", SNR 3, NAME_C[] \"MAIN.SRC\", SNR_C 3, I_EXECUTED TRUE, P_ARRIVED 0}";
			ProcessInstructionPointer pointer;
			CallerStackItem[] stack;

			ProIPConverter.Parse(noCaller, out pointer, out stack);
			Assert.Equal(new KRLLinePragma("MAIN.SRC", 3), Assert.Single(stack).LinePragma);

			ProIPConverter.Parse(noCaller, "{RUNTIME_DATA: VISIBLE TRUE, NAME[] \"MAIN.SRC\", SNR 3}", out pointer, out stack);
			// A runtime entry equal to that place adds nothing.
			Assert.Single(stack);

			ProIPConverter.Parse(noCaller, "{RUNTIME_DATA: VISIBLE FALSE, NAME[] \"ERR.SRC\", SNR 9}", out pointer, out stack);
			Assert.Equal(2, stack.Length);
			// A runtime entry that differs goes in front and keeps VISIBLE FALSE as its Visible
			// value.
			Assert.False(stack[0].Visible);
			Assert.Equal(new KRLLinePragma("ERR.SRC", 9), stack[0].LinePragma);

			ProIPConverter.Parse(SubCalledFromMain, "{RUNTIME_DATA: VISIBLE TRUE, NAME[] \"ERR.SRC\", SNR 9}", out pointer, out stack);
			Assert.Equal(3, stack.Length);
			// On SubCalledFromMain the runtime entry comes ahead of the two callers, making three
			// entries.
			Assert.Equal(new KRLLinePragma("ERR.SRC", 9), stack[0].LinePragma);
		}

		[Fact]
		public void ConverterGivesNoPointerForTextThatDoesNotMatch()
		{
			ProcessInstructionPointer pointer;
			CallerStackItem[] stack;
			// Text with an empty name and missing fields is expected to give a null pointer and an
			// empty stack.
			ProIPConverter.Parse("{PRO_IP: NAME[] \"\", SNR 0}", out pointer, out stack);
			Assert.Null(pointer);
			Assert.Empty(stack);

			// Without any pointer text, the runtime entry is still returned, as the only stack
			// entry.
			ProIPConverter.Parse("", "{RUNTIME_DATA: VISIBLE TRUE, NAME[] \"ERR.SRC\", SNR 9}", out pointer, out stack);
			Assert.Null(pointer);
			Assert.Equal(new KRLLinePragma("ERR.SRC", 9), Assert.Single(stack).LinePragma);
		}
	}
}
