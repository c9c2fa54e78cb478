/*
 * Status-bar panel that shows the program name of one interpreter. The "interpreter" parameter is
 * parsed by ProStateContents.ParseTypeFromString. The handler stores each new name, and Refresh
 * copies it into the text, so the panel is blank until the first event arrives.
 */
using System.Collections.Specialized;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;

namespace BelneVel.KRCPanelProvider
{
	internal class ProNameContents : PanelContents
	{
		public readonly InterpreterTypes Interpreter;
		private string current;

		internal static ProNameContents Create(NameValueCollection parameter)
		{
			InterpreterTypes type = ProStateContents.ParseTypeFromString(parameter["interpreter"]);
			return new ProNameContents(type);
		}

		private ProNameContents(InterpreterTypes interpreter)
		{
			this.Interpreter = interpreter;
			// The chosen interpreter is kept in a field so that Dispose unsubscribes from the same
			// interpreter it subscribed to.
			RobotImpl.Instance.Interpreters[Interpreter].ProgramNameChanged	+= new ProgramNameChangedEventHandler(OnProgramNameChanged);
		}

		protected override void Dispose(bool disposing)
		{
			RobotImpl.Instance.Interpreters[Interpreter].ProgramNameChanged	-= new ProgramNameChangedEventHandler(OnProgramNameChanged);
			base.Dispose (disposing);
		}

		public override void Refresh()
		{
			this.Text = this.current;
		}
		
		private void OnProgramNameChanged(object sender, ProgramNameChangedEventArgs ea)
		{
			current = ea.NewName;
		}
	}
}
