/*
 * Declares the robot contract: identity data such as name, color, serial numbers, runtime and
 * transformation, plus the subsystems reached through it. It also covers controller state that
 * callers read and follow through change events. Each change event pairs with the property of the
 * same subject, and its argument class exposes the new value as a readonly field set once in its
 * constructor.
 */
using System;
using System.Drawing;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.IOControl;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.KRCModel.Robot.Movement;
using BelneVel.KRCModel.Robot.PowerManagement;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.KRCModel.Robot
{
	/// <summary>
	/// The robot of the controller and its subsystems.
	/// </summary>
	public interface IRobot
	{
		event RobotNameChangedEventHandler RobotNameChanged;
		string Name { get; set; }
		event EventHandler RobotColorChanged;
		Color Color { get; set; }
		string SerialNumber { get; set; }
		string SerialNumberBackUp { get; set; }
		int Runtime { get; set; }
		int RuntimeBackUp { get; set; }
		string TransformationNameMADA { get; }
		string TransformationName { get; set; }
		string KernelSystemInfo { get; }

		IInterpreters Interpreters { get; }
		IKRLVariables KRLVariables { get; }
		IIOControl IOControl { get; }
		IPowerManagement PowerManagement { get; }
		IKcp Kcp { get; }
		IMovement Movement { get; }

		event ModeOperationChangedEventHandler ModeOperationChanged;
		OperationModes ModeOperation { get; set; }
		event DriveStateChangedEventHandler DriveStateChanged;
		bool DrivesReady { get; }
		bool IsPrecisionRobot { get; }
		event OverrideChangedEventHandler OverrideChanged;
		/// <summary>
		/// Override and JogOverride are read-only here, yet both have change events, and those
		/// events share OverrideChangedEventArgs. NewOverride carries the new value of whichever of
		/// the two fired.
		/// </summary>
		int Override { get; }
		event OverrideChangedEventHandler JogOverrideChanged;
		int JogOverride { get; }
		event EventHandler ManualJogModeChanged;
		ManualJogModes ManualJogMode { get; set; }
	}

	/// <summary>
	/// Operating modes of the controller ($MODE_OP); Ext is the status bar's name of AutEx.
	/// </summary>
	public enum OperationModes
	{
		/// <summary>
		/// The values count up from 0: T1 is 0, T2 is 1, Aut is 2 and AutEx is 3. Ext takes 3 as
		/// well, so Unknown is 4. Since Ext equals AutEx, a switch cannot list both, and formatting
		/// 3 may give either name.
		/// </summary>
		T1,
		T2,
		Aut,
		AutEx,
		Ext = AutEx,
		Unknown
	}

	public enum ManualJogModes
	{
		/// <summary>
		/// Disabled is 0, which makes it the default value of a ManualJogModes field.
		/// </summary>
		Disabled,
		JointJog
	}

	public delegate void RobotNameChangedEventHandler(object sender, RobotNameChangedEventArgs e);

	public class RobotNameChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Unlike the other event arguments in this file, which hold only the new value, this one
		/// carries both the old and the new name.
		/// </summary>
		public readonly string OldName;
		public readonly string NewName;

		public RobotNameChangedEventArgs(string oldName, string newName)
		{
			this.OldName = oldName;
			this.NewName = newName;
		}
	}

	public delegate void ModeOperationChangedEventHandler(object sender, ModeOperationChangedEventArgs e);

	public class ModeOperationChangedEventArgs : EventArgs
	{
		public readonly OperationModes NewModeOp;

		public ModeOperationChangedEventArgs(OperationModes newModeOp)
		{
			this.NewModeOp = newModeOp;
		}
	}

	public delegate void DriveStateChangedEventHandler(object sender, DriveStateChangedEventArgs e);

	public class DriveStateChangedEventArgs : EventArgs
	{
		public readonly bool NewDriveState;

		public DriveStateChangedEventArgs(bool newDriveState)
		{
			this.NewDriveState = newDriveState;
		}
	}

	public delegate void OverrideChangedEventHandler(object sender, OverrideChangedEventArgs e);

	public class OverrideChangedEventArgs : EventArgs
	{
		public readonly int NewOverride;

		public OverrideChangedEventArgs(int newOverride)
		{
			this.NewOverride = newOverride;
		}
	}
}
