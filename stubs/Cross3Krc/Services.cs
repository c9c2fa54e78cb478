// Stand-in: the services that the COM interop stand-in's factory hands out, each working on the
// process-wide Controller. A failed call throws a COMException, and the service's GetLastError
// then gives the message.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.PowerManagement;

namespace PrimaryInterOp.Cross3Krc
{
	public class KrcServiceFactoryClass : KrcServiceFactory
	{
		public object GetService(string name, string client)
		{
			switch (name)
			{
				case "WBC_KrcLib.SyncVar": return new SyncVar();
				case "WBC_KrcLib.SyncSelect": return new SyncSelect();
				case "WBC_KrcLib.SyncModule": return new SyncModule();
				case "WBC_KrcLib.SyncMisc": return new SyncMisc();
				case "WBC_KrcLib.SyncIo": return new SyncIo();
				case "WBC_KrcLib.SyncPowerOn": return new SyncPowerOn();
				case "WBC_KrcLib.SyncMotion": return new SyncMotion();
				case "WBC_KrcLib.AsyncKcpKey": return new AsyncKcpKey();
				default: throw new COMException("No controller service " + name);
			}
		}
	}

	internal abstract class SyncService : IKSyncError
	{
		private TKMessage lastError;

		public void GetLastError(out TKMessage message)
		{
			message = this.lastError;
		}

		protected COMException Fail(TKMessage message)
		{
			this.lastError = message;
			return new COMException(message.Key);
		}
	}

	internal class SyncVar : SyncService, ICKSyncVar
	{
		private static readonly Regex varStateCall = new Regex("^VARSTATE\\(\"(?<Name>.*)\"\\)$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Reads a declared variable, or answers VarState("name"); the path is not looked at.
		/// </summary>
		public string ShowVar(string path, string name)
		{
			Match varState = varStateCall.Match(name.Trim());
			if (varState.Success)
				return Controller.Read(varState.Groups["Name"].Value) == null ? "#UNKNOWN" : "#INITIALIZED";
			string value = Controller.Read(name);
			if (value == null)
				throw Fail(Controller.Message(Controller.UnknownVariable, name));
			return value;
		}

		public void SetVar(string name, string value)
		{
			if (!Controller.Write(name, value))
				throw Fail(Controller.Message(Controller.UnknownVariable, name));
		}
	}

	internal class SyncSelect : SyncService, ICKSyncSelect2
	{
		public void Select(string name, string parameter, bool force)
		{
			Controller.Select(name);
		}

		public void Run(string name, string parameter, bool force)
		{
			Select(name, parameter, force);
			Start(InterpreterTypes.INTERPRETER);
		}

		public void Start(InterpreterTypes interpreter)
		{
			TKMessage? refusal = Controller.Start((int)interpreter);
			if (refusal.HasValue)
				throw Fail(refusal.Value);
		}

		public void Stop(InterpreterTypes interpreter)
		{
			Controller.SetState((int)interpreter, "#P_STOP");
		}

		public void Reset(InterpreterTypes interpreter)
		{
			Controller.SetState((int)interpreter, "#P_RESET");
		}

		public void Cancel(InterpreterTypes interpreter)
		{
			Controller.SetState((int)interpreter, "#P_FREE");
			Controller.Write("$PRO_NAME" + (int)interpreter + "[]", "\"\"");
		}

		public void DisableStart(bool disable, string errorMsg)
		{
			Controller.DisableStart(disable, errorMsg);
		}
	}

	internal class SyncModule : SyncService, ICKSyncModule
	{
		/// <summary>
		/// The modules of the interpreter's selected program: its source and its data list.
		/// </summary>
		public object ModuleDependenciesList(InterpreterTypes interpreter)
		{
			string program = Controller.ProgramName((int)interpreter);
			if (program.Length == 0)
				return new string[0];
			return new string[] { program + ".SRC", program + ".DAT" };
		}
	}

	internal class SyncMisc : SyncService, ICKSyncMisc
	{
		public void Execute(string command)
		{
			Controller.Keep("Execute", command);
		}
	}

	internal class SyncIo : SyncService, ICKSyncIo
	{
		/// <summary>
		/// Driver -1 addresses no single driver; any other number outside 0..31 is refused.
		/// </summary>
		public void IoControl(EKIOControl command, int driver, int value)
		{
			if (driver < -1 || driver > 31)
				throw Fail(Controller.Message(Controller.InvalidDriver, driver.ToString(CultureInfo.InvariantCulture)));
			if (command == EKIOControl.ikioSetIsSerialLoggingOn)
				Controller.SerialLogging = value != 0;
			Controller.Keep("IoControl", command, driver, value);
		}
	}

	internal class SyncPowerOn : SyncService, ICKSyncPowerOn2
	{
		public void GetStartType(ref EKPowerStartType startType, ref bool reboot)
		{
			startType = (EKPowerStartType)Controller.StartType;
			reboot = Controller.Reboot;
		}

		public void SetStartType(PowerStartTypes startType, bool reboot)
		{
			Controller.StartType = startType;
			Controller.Reboot = reboot;
		}

		public void Shutdown()
		{
			Controller.Keep("Shutdown", Controller.StartType, Controller.Reboot);
		}
	}

	internal class SyncMotion : SyncService, ICKSyncMotion
	{
		public void Move(string statement)
		{
			Controller.Keep(statement);
		}
	}

	/// <summary>
	/// The teach pendant's keys; a press acts on the interpreter and answers through the callback
	/// at once, a release is only kept.
	/// </summary>
	internal class AsyncKcpKey : ICKAsyncKcpKey
	{
		public void Start(ICKCallbackKcpKey callback, int jobId, EKInterpreter interpreter, bool minus, bool released)
		{
			Controller.Keep("Start", interpreter, minus ? "-" : "+", released ? "released" : "pressed");
			if (released)
				return;
			TKMessage? refusal = Controller.Start((int)interpreter);
			if (refusal.HasValue)
			{
				TKMessage message = refusal.Value;
				((IKCallbackError)callback).OnError(1, ref message);
			}
			else
			{
				callback.OnStart(jobId);
			}
		}

		public void Stop(ICKCallbackKcpKey callback, int jobId, EKInterpreter interpreter, bool released)
		{
			Controller.Keep("Stop", interpreter, released ? "released" : "pressed");
			if (released)
				return;
			Controller.SetState((int)interpreter, "#P_STOP");
			callback.OnStop(jobId);
		}

		public void Move(ICKCallbackKcpKey callback, int jobId, int axis, bool plusDirection, int key, bool off)
		{
			Controller.Keep("Move", axis, plusDirection ? "+" : "-", key, off ? "off" : "on");
			callback.OnMove(jobId);
		}

		public void Move6D(ICKCallbackKcpKey callback, int jobId, bool off)
		{
			Controller.Keep("Move6D", off ? "off" : "on");
			callback.OnMove6D(jobId);
		}
	}
}
