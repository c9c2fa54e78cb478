/*
 * Status-bar panel that shows an interpreter's letter, coloured by that interpreter's program
 * state. ParseTypeFromString is shared with ProNameContents to turn the "interpreter" parameter
 * into an interpreter type. The constructor sets the fixed letter and subscribes to the state
 * event. The handler stores the new state, and Refresh maps it to background and foreground
 * colours.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using Point = System.Drawing.Point;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using System.Globalization;

namespace BelneVel.KRCPanelProvider
{
	internal class ProStateContents : PanelContents
	{
		public readonly InterpreterTypes Interpreter;
		private ProStates current;

		internal static ProStateContents Create(NameValueCollection parameter)
		{
			InterpreterTypes type = ParseTypeFromString(parameter["interpreter"]);
			return new ProStateContents(type);
		}

		internal static InterpreterTypes ParseTypeFromString(string interpreterText)
		{
			// A number or a name is accepted in any letter case. For example, "0" and "submit"
			// both give Submit, and a missing value is read as "1", meaning Robot. Text that
			// matches no case also keeps Robot.
			InterpreterTypes type = InterpreterTypes.Robot;
			if(interpreterText == null) {
				interpreterText = "1";
			}
			switch(interpreterText.ToUpper(CultureInfo.InvariantCulture)) {
				case "0":
				case "SUBMIT":
					type = InterpreterTypes.Submit;
					break;
				case "1":
				case "ROBOT":
					type = InterpreterTypes.Robot;
					break;
				case "2":
				case "EXPRESSION":
					type = InterpreterTypes.Expression;
					break;
			}
			return type;
		}

		private ProStateContents(InterpreterTypes interpreter)
		{
			this.Interpreter = interpreter;
			switch(Interpreter) {
			    case InterpreterTypes.Expression:
				    // The letter is set once here; Refresh changes only the colours.
				    Text = "E";
				    break;
			    case InterpreterTypes.Robot:
				    Text = "R";
				    break;
			    case InterpreterTypes.Submit:
				    Text = "S";
				    break;
			}
			RobotImpl.Instance.Interpreters[Interpreter].ProgramStateChanged += new ProgramStateChangedEventHandler(OnProgramStateChanged);
		}

		protected override void Dispose(bool disposing)
		{
			RobotImpl.Instance.Interpreters[Interpreter].ProgramStateChanged -= new ProgramStateChangedEventHandler(OnProgramStateChanged);
			base.Dispose (disposing);
		}

		public override void Refresh()
		{
			// Active shows lime, Breakpointed black with white text, Held yellow and Halted red.
			// Every other state, including the initial default value, clears the background to
			// Color.Empty.
			switch(current) {
			    case ProStates.Active:
				    BackgroundColor = Color.Lime;
				    ForegroundColor = Color.Black;
				    break;
			    case ProStates.Breakpointed:
				    BackgroundColor = Color.Black;
				    ForegroundColor = Color.White;
				    break;
			    case ProStates.Held:
				    BackgroundColor = Color.Yellow;
				    ForegroundColor = Color.Black;
				    break;
			    case ProStates.Halted:
				    BackgroundColor = Color.Red;
				    ForegroundColor = Color.Black;
				    break;
			    default:
				    BackgroundColor = Color.Empty;
				    ForegroundColor = Color.Black;
				    break;
			}
		}

		private void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs ea)
		{
			current = ea.NewProState;
		}
	}
}
