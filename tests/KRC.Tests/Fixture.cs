using System;
using System.Threading;
using BelneVel.KRCModel.Robot;
using Microsoft.Win32;

// The tests share the process-wide controller stand-in and RobotImpl.Instance.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace KRC.Tests
{
	internal static class Fixture
	{
		public const string Key = "SOFTWARE\\LANDALIA Roboter GmbH";

		/// <summary>
		/// RobotImpl.Instance, with the registry key that the controller's installation makes.
		/// </summary>
		public static IRobot Robot
		{
			get
			{
				Registry.LocalMachine.CreateSubKey(Key).Close();
				return RobotImpl.Instance;
			}
		}

		/// <summary>
		/// Writes a variable as the controller would change it.
		/// </summary>
		public static void Set(string name, object value)
		{
			Robot.KRLVariables[name].RawValue = value;
		}

		public static string Get(string name)
		{
			return (string)Robot.KRLVariables[name].RawValue;
		}

		/// <summary>
		/// Waits for an observation to deliver; false after five seconds.
		/// </summary>
		public static bool Until(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(20);
			}
			return true;
		}
	}
}
