// Stand-in: the controller's COM interop (PrimaryInterOp.Cross3Krc), a device that is not here.
// These are the services and types that the model calls, with the signatures its calls give.
// Controller.cs holds the one process-wide controller behind them.
using System;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.PowerManagement;

namespace PrimaryInterOp.Cross3Krc
{
	/// <summary>
	/// A controller message, as a failed service call or an error callback reports it.
	/// </summary>
	public struct TKMessage
	{
		public int Type;
		public string Source;
		public int Number;
		public string Module;
		public string Key;
		public string[] Parameters;
		public DateTime Time;
	}

	public struct TKDialog
	{
	}

	public enum EKIOControl
	{
		ikioReload,
		ikioStartDriver,
		ikioSnapShot,
		ikioReconfMotionDriver,
		ikioSetIsSerialLoggingOn,
		ikioResetSerial
	}

	public enum EKPowerStartType
	{
		PST_COLD = 1,
		PST_WARM = 2
	}

	public enum EKInterpreter
	{
		ikInterpreter = 1
	}

	/// <summary>
	/// Every synchronous service keeps the error of its last failed call.
	/// </summary>
	public interface IKSyncError
	{
		void GetLastError(out TKMessage message);
	}

	public interface ICKSyncVar : IKSyncError
	{
		string ShowVar(string path, string name);
		void SetVar(string name, string value);
	}

	public interface ICKSyncSelect2 : IKSyncError
	{
		void Select(string name, string parameter, bool force);
		void Run(string name, string parameter, bool force);
		void Start(InterpreterTypes interpreter);
		void Stop(InterpreterTypes interpreter);
		void Reset(InterpreterTypes interpreter);
		void Cancel(InterpreterTypes interpreter);
		void DisableStart(bool disable, string errorMsg);
	}

	public interface ICKSyncModule : IKSyncError
	{
		object ModuleDependenciesList(InterpreterTypes interpreter);
	}

	public interface ICKSyncMisc : IKSyncError
	{
		void Execute(string command);
	}

	public interface ICKSyncIo : IKSyncError
	{
		void IoControl(EKIOControl command, int driver, int value);
	}

	public interface ICKSyncPowerOn2 : IKSyncError
	{
		void GetStartType(ref EKPowerStartType startType, ref bool reboot);
		void SetStartType(PowerStartTypes startType, bool reboot);
		void Shutdown();
	}

	public interface ICKSyncMotion : IKSyncError
	{
		void Move(string statement);
	}

	public interface IKCallbackError
	{
		void OnError(int nID, ref TKMessage pErrorData);
	}

	public interface ICKCallbackKcpKey
	{
		void OnMove(int nJobId);
		void OnMove6D(int nJobId);
		void OnStart(int nJobId);
		void OnStop(int nJobId);
	}

	/// <summary>
	/// The keys of the teach pendant; the answer comes through the callback.
	/// </summary>
	public interface ICKAsyncKcpKey
	{
		void Start(ICKCallbackKcpKey callback, int jobId, EKInterpreter interpreter, bool minus, bool released);
		void Stop(ICKCallbackKcpKey callback, int jobId, EKInterpreter interpreter, bool released);
		void Move(ICKCallbackKcpKey callback, int jobId, int axis, bool plusDirection, int key, bool off);
		void Move6D(ICKCallbackKcpKey callback, int jobId, bool off);
	}

	public interface KrcServiceFactory
	{
		object GetService(string name, string client);
	}
}
