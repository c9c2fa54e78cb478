/*
 * Status-bar panel that shows the name of the file at the robot interpreter's current program
 * position, without its extension. The position event sets the name, and the program-state event
 * clears it when the program goes idle or is unselected. Refresh copies the stored name into the
 * panel text.
 */
using System.Collections.Specialized;
using System.IO;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;

namespace BelneVel.KRCPanelProvider
{
	internal class ProIPNameContents : PanelContents
	{
		private string current;

		internal static ProIPNameContents Create(NameValueCollection parameter)
		{
			return new ProIPNameContents();
		}

		private ProIPNameContents()
		{
			// Only the Robot interpreter is watched; this panel does not read an interpreter
			// parameter.
			RobotImpl.Instance.Interpreters[InterpreterTypes.Robot].ProgramStateChanged	+= new ProgramStateChangedEventHandler(OnProgramStateChanged);
			RobotImpl.Instance.Interpreters[InterpreterTypes.Robot].ProIPChanged += new ProIPChangedEventHandler(OnProIPChanged);
		}

		protected override void Dispose(bool disposing)
		{
			RobotImpl.Instance.Interpreters[InterpreterTypes.Robot].ProgramStateChanged	-= new ProgramStateChangedEventHandler(OnProgramStateChanged);
			RobotImpl.Instance.Interpreters[InterpreterTypes.Robot].ProIPChanged -= new ProIPChangedEventHandler(OnProIPChanged);
			base.Dispose(disposing);
		}

		public override void Refresh()
		{
			Text = current;
		}

		private void OnProgramStateChanged(object sender, ProgramStateChangedEventArgs ea)
		{
			if(ea.NewProState == ProStates.Idle || ea.NewProState == ProStates.Unselected) {
				this.current = string.Empty;
			}
		}

		private void OnProIPChanged(object sender, ProIPChangedEventArgs ea)
		{
			if(ea != null && ea.NewIP != null && ea.NewIP.LinePragma != null) {
				current = Path.GetFileNameWithoutExtension(ea.NewIP.LinePragma.FullName);
			} else {
				current = string.Empty;
			}
		}
	}
}
