using System;
using System.Runtime.InteropServices;
using System.Threading;
using PrimaryInterOp.Cross3Krc;

namespace BelneVel.KRCModel.CrossKrc
{
	/// <summary>
	/// Reads, writes and observes KRL variables through the controller's variable service.
	/// Errors of the controller come out as KRCException.
	/// </summary>
	public sealed class KrcVariableCommands
	{
		private static ICKSyncVar syncVar;

		private KrcVariableCommands()
		{
		}

		private static ICKSyncVar SyncVar
		{
			get
			{
				if (syncVar == null)
				{
					KrcServiceFactoryClass factory = new KrcServiceFactoryClass();
					syncVar = (ICKSyncVar)factory.GetService("WBC_KrcLib.SyncVar", "KrcVariableCommands");
					if (Marshal.IsComObject(factory))
						Marshal.ReleaseComObject(factory);
				}
				return syncVar;
			}
		}

		public static string ShowVar(string name)
		{
			return ShowVar(String.Empty, name);
		}

		/// <summary>
		/// Reads a variable, or evaluates an expression, in the module given by path.
		/// </summary>
		public static string ShowVar(string path, string name)
		{
			try
			{
				return SyncVar.ShowVar(path, name);
			}
			catch (COMException exception)
			{
				throw ComError.Handling(SyncVar, exception);
			}
		}

		public static void SetVar(string name, string value)
		{
			try
			{
				SyncVar.SetVar(name, value);
			}
			catch (COMException exception)
			{
				throw ComError.Handling(SyncVar, exception);
			}
		}

		/// <summary>
		/// Reads the variable every cycle milliseconds and calls back whenever its text differs from
		/// the one delivered before; the first read is always delivered, and so is an error, which
		/// ends the observation.
		/// </summary>
		public static IAsyncResult StartSetInfo(string name, int cycle, AsyncCallback callback, object state)
		{
			return new SetInfoObservation(name, cycle, callback, state);
		}

		/// <summary>
		/// The value of the read that called back, or that read's error.
		/// </summary>
		public static string GetSetInfoResult(IAsyncResult result)
		{
			SetInfoObservation observation = (SetInfoObservation)result;
			if (observation.Error != null)
				throw observation.Error;
			return observation.Value;
		}

		public static void CancelSetInfo(IAsyncResult result)
		{
			((SetInfoObservation)result).Stop();
		}

		private sealed class SetInfoObservation : IAsyncResult
		{
			private readonly string name;
			private readonly int cycle;
			private readonly AsyncCallback callback;
			private readonly object state;
			private readonly ManualResetEvent stopped = new ManualResetEvent(false);
			private readonly Timer timer;
			internal string Value;
			internal KRCException Error;

			internal SetInfoObservation(string name, int cycle, AsyncCallback callback, object state)
			{
				this.name = name;
				this.cycle = cycle;
				this.callback = callback;
				this.state = state;
				// Armed only once assigned: the first read may run at once on another thread.
				this.timer = new Timer(new TimerCallback(Read), null, Timeout.Infinite, Timeout.Infinite);
				this.timer.Change(0, Timeout.Infinite);
			}

			/// <summary>
			/// The next read is scheduled only after the callback returned, so reads and callbacks
			/// never overlap.
			/// </summary>
			private void Read(object unused)
			{
				bool deliver;
				lock (this)
				{
					if (this.IsCompleted)
						return;
					try
					{
						string value = ShowVar(this.name);
						deliver = this.Value == null || value != this.Value;
						this.Value = value;
					}
					catch (KRCException exception)
					{
						this.Error = exception;
						this.Stop();
						deliver = true;
					}
				}
				if (deliver)
					this.callback(this);
				lock (this)
				{
					if (!this.IsCompleted)
						this.timer.Change(this.cycle, Timeout.Infinite);
				}
			}

			internal void Stop()
			{
				lock (this)
				{
					this.stopped.Set();
					this.timer.Dispose();
				}
			}

			public object AsyncState { get { return this.state; } }
			public WaitHandle AsyncWaitHandle { get { return this.stopped; } }
			public bool CompletedSynchronously { get { return false; } }
			public bool IsCompleted { get { return this.stopped.WaitOne(0); } }
		}
	}
}
