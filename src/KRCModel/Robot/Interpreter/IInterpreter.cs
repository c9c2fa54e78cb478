using System;

namespace BelneVel.KRCModel.Robot.Interpreter
{
	/// <summary>
	/// All interpreters of the robot.
	/// </summary>
	public interface IInterpreters
	{
		void Run(string name, string parameter, bool forceRun);
		void Select(string name, string parameter, bool forceSelect);
		void DisableStart(bool disable, string errorMsg);
		void Execute(string command);
		IInterpreter this[int index] { get; }
		IInterpreter this[InterpreterTypes type] { get; }
		event ProIPChangedEventHandler RuntimeError;
	}

	/// <summary>
	/// One interpreter of the robot and the program selected in it.
	/// </summary>
	public interface IInterpreter
	{
		InterpreterTypes Type { get; }
		void Cancel();
		void Reset();
		void Start();
		void Stop();
		event ProgramStateChangedEventHandler ProgramStateChanged;
		ProStates ProgramState { get; }
		event ProgramModeChangedEventHandler ProgramModeChanged;
		ProModes ProgramMode { get; set; }
		event ProgramNameChangedEventHandler ProgramNameChanged;
		string ProgramName { get; }
		event ProIPChangedEventHandler RuntimeError;
		event ProIPChangedEventHandler ProIPChanged;
		ProcessInstructionPointer ProIP { get; }
		CallerStackItem[] CallerStack { get; }
		string[] LinkList { get; }
	}

	/// <summary>
	/// The interpreters, in the order of their index; the status bar names them Submit, Robot and
	/// Expression.
	/// </summary>
	public enum InterpreterTypes
	{
		CONTINUOUS = 0,
		INTERPRETER = 1,
		KCP = 2,
		Submit = CONTINUOUS,
		Robot = INTERPRETER,
		Expression = KCP
	}

	/// <summary>
	/// Program states ($PRO_STATEn), with the status bar's names of them.
	/// </summary>
	public enum ProStates
	{
		FREE,
		RESET,
		ACTIVE,
		STOP,
		END,
		UNKNOWN,
		Unselected = FREE,
		Held = RESET,
		Active = ACTIVE,
		Halted = STOP,
		Breakpointed = END,
		Idle = UNKNOWN
	}

	/// <summary>
	/// Program run modes ($PRO_MODEn).
	/// </summary>
	public enum ProModes
	{
		GO,
		M_STEP,
		I_STEP,
		B_STEP,
		UNKNOWN
	}

	/// <summary>
	/// Where the robot is relative to the path of the current motion (P_ARRIVED of $PRO_IP).
	/// </summary>
	public enum PathStates
	{
		NoMotion,
		BeforePath,
		OnPath
	}

	public delegate void ProgramStateChangedEventHandler(object sender, ProgramStateChangedEventArgs e);

	public class ProgramStateChangedEventArgs : EventArgs
	{
		public readonly ProStates NewProState;

		public ProgramStateChangedEventArgs(ProStates newProState)
		{
			this.NewProState = newProState;
		}
	}

	public delegate void ProgramModeChangedEventHandler(object sender, ProgramModeChangedEventArgs e);

	public class ProgramModeChangedEventArgs : EventArgs
	{
		public readonly ProModes NewProMode;

		public ProgramModeChangedEventArgs(ProModes newProMode)
		{
			this.NewProMode = newProMode;
		}
	}

	public delegate void ProgramNameChangedEventHandler(object sender, ProgramNameChangedEventArgs e);

	public class ProgramNameChangedEventArgs : EventArgs
	{
		public readonly string OldName;
		public readonly string NewName;

		public ProgramNameChangedEventArgs(string oldName, string newName)
		{
			this.OldName = oldName;
			this.NewName = newName;
		}
	}

	public delegate void ProIPChangedEventHandler(object sender, ProIPChangedEventArgs e);

	public class ProIPChangedEventArgs : EventArgs
	{
		public readonly ProcessInstructionPointer NewIP;
		public readonly CallerStackItem[] NewCallerStack;

		public ProIPChangedEventArgs(ProcessInstructionPointer newIP, CallerStackItem[] newCallerStack)
		{
			this.NewIP = newIP;
			this.NewCallerStack = newCallerStack;
		}
	}
}
