using System;
using BelneVel.KRCModel.Robot;
using Microsoft.Win32;

namespace RobotExample
{
	/// <summary>
	/// Uses the robot model as a caller does: prints the robot's name, operating mode, drive state
	/// and overrides, sets the operating mode named on the command line and prints them again.
	/// </summary>
	internal class Program
	{
		private static int Main(string[] args)
		{
			// The controller's installation creates this key; on this machine the example does.
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\LANDALIA Roboter GmbH").Close();

			IRobot robot = RobotImpl.Instance;
			Print(robot);
			if (args.Length == 0)
				return 0;

			OperationModes mode;
			if (!Enum.TryParse(args[0], true, out mode) || !Enum.IsDefined(typeof(OperationModes), mode))
			{
				Console.Error.WriteLine("usage: RobotExample.exe [T1|T2|Aut|AutEx]");
				return 2;
			}
			robot.ModeOperation = mode;
			Console.WriteLine("Operating mode set to {0}", mode);
			Print(robot);
			return 0;
		}

		private static void Print(IRobot robot)
		{
			Console.WriteLine("Robot {0}: mode {1}, drives {2}, override {3}%, jog override {4}%",
				robot.Name, robot.ModeOperation, robot.DrivesReady ? "ready" : "off", robot.Override, robot.JogOverride);
		}
	}
}
