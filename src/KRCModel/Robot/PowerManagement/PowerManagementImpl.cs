/*
 * Wraps a COM power-on service and two cached KRL variables, $POWEROFF_DELAYTIME and $POWER_FAIL,
 * behind IPowerManagement. The constructor gets the service from a factory. Start type and reboot
 * flag are read fresh from that service on each access through GetStartType and written through
 * SetStartType, which share one COM error path. Variable wrappers are fetched once from the
 * variables object, kept in usedVariables and disposed in Dispose, and each change event hooks its
 * wrapper's Changed event only while it has subscribers. ShutDown chooses between a window message
 * to a running StartKRC process and the service's own Shutdown, based on the current start type
 * and reboot flag.
 */
using System;
using System.Collections;
using System.Diagnostics;

using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot.PowerManagement;
using BelneVel.KRCModel.Robot.Variables;
using System.Runtime.InteropServices;

namespace BelneVel.KRCModel.Robot.PowerManagement
{
		public class PowerManagementImpl : ModelElementImpl, IPowerManagement
	{
			/// <summary>
			/// Message id for SendMessage in ShutDown, so the string reaches the other process's
			/// window as a COPYDATASTRUCT.
			/// </summary>
			public const int WM_COPYDATA = 0x4A;

			/// <summary>
			/// Sequential layout keeps the field order dwData, cbData, lpData so the struct matches
			/// the native layout that SendMessage expects.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public struct COPYDATASTRUCT
			{
				public IntPtr dwData;
				public int cbData;
				public IntPtr lpData;
			}   

			/// <summary>
			/// lParam is passed by ref so the struct's address goes to the native call; SendMessage
			/// returns only after the target window has handled the message.
			/// </summary>
			[DllImport("user32", CharSet=CharSet.Auto)]
			public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, ref COPYDATASTRUCT lParam);

		#region private Felder

		/// <summary>
		/// COM service for start type, reboot flag and shutdown; set in the constructor and
		/// released in Dispose.
		/// </summary>
		private PrimaryInterOp.Cross3Krc.ICKSyncPowerOn2 syncPowerOn = null;
		private IKRLVariables krlVars;
		private EventHandler startTypeChangedEvent = null;
		private PowerOffDelayTimeChangedEventHandler powerOffDelayTimeChangedEvent = null;
		private PowerFailChangedEventHandler		powerFailChangedEvent = null;
		/// <summary>
		/// Variable wrappers keyed by KRL variable name, so each variable is looked up once and
		/// disposed once.
		/// </summary>
		private Hashtable usedVariables = new Hashtable();
		/// <summary>
		/// -1 cast to the enum means "not read yet"; DefaultStartType fills it on its first
		/// successful read.
		/// </summary>
		protected PowerStartTypes defaultStartType = (PowerStartTypes)(-1);
		/// <summary>
		/// -1 means no default captured yet; it is filled by whichever runs first, the
		/// PowerOffDelayTime setter or the DefaultPowerOffDelayTime getter.
		/// </summary>
		private int defaultPowerOffDelayTime = -1;
	
		#endregion

		/// <summary>
		/// Cast to the interface so this class can call its own explicitly implemented members.
		/// </summary>
		private IPowerManagement thisPowerManagement
		{
			get
			{
				return this as IPowerManagement;
			}
		}

		public PowerManagementImpl(ModelElementImpl parent, IKRLVariables variables) :
			base(parent)
		{
			this.krlVars = variables;

			// The factory is only needed to get the service, so it is released right away and only
			// the service reference is kept.
			PrimaryInterOp.Cross3Krc.KrcServiceFactoryClass factory = new PrimaryInterOp.Cross3Krc.KrcServiceFactoryClass();
			this.syncPowerOn = (PrimaryInterOp.Cross3Krc.ICKSyncPowerOn2)factory.GetService("WBC_KrcLib.SyncPowerOn", this.Parent.ToString());
			if (Marshal.IsComObject(factory))
				Marshal.ReleaseComObject(factory);
		}

		#region ModelElementImpl
		/// <summary>
		/// Returns at once if already disposed; when disposing, it disposes every cached variable
		/// wrapper and releases the COM service before the base class runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.disposed)
				return;

			if (disposing)
			{
				foreach(object o in this.usedVariables.Values)
				{
					IDisposable disposable = o as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}

				this.usedVariables = null;

				if (this.syncPowerOn != null)
				{
					if (Marshal.IsComObject(this.syncPowerOn))
						Marshal.ReleaseComObject(this.syncPowerOn);
					this.syncPowerOn = null;
				}

				if (this.krlVars != null)
					this.krlVars = null;
			}

			base.Dispose(disposing);
		}
		#endregion

		#region IPowerManagement members
		// Property DefaultStartType
		PowerStartTypes IPowerManagement.DefaultStartType
		{
			get 
			{
				// The start type is captured on the first successful read and kept from then on;
				// if the read throws, the sentinel stays, is returned, and the next call tries
				// again.
				if (defaultStartType == (PowerStartTypes)(-1))
				{
					try
					{
						defaultStartType = thisPowerManagement.StartType;
					}
					catch {}
				}

				return defaultStartType;
			}
		}

		// Event StartTypeChanged
		event EventHandler IPowerManagement.StartTypeChanged
		{
			add
			{
				startTypeChangedEvent += value;
			}
			remove
			{
				startTypeChangedEvent -= value;
			}
		}

		private void RaiseStartTypeChanged()
		{
			if (startTypeChangedEvent != null)
				startTypeChangedEvent(this, EventArgs.Empty);
		}

    // Property PowerOffDelayTime
    VariableInfo PowerOffDelayTimeInfo
    {
			// Creates the wrapper on first use and caches it; the as cast yields null if the
			// stored object is not a VariableInfo.
			get
			{
				if (!this.usedVariables.ContainsKey("$POWEROFF_DELAYTIME"))
				{
					this.usedVariables["$POWEROFF_DELAYTIME"] = this.krlVars["$POWEROFF_DELAYTIME"];
				}

				return this.usedVariables["$POWEROFF_DELAYTIME"] as VariableInfo;
			}
		}

		event PowerOffDelayTimeChangedEventHandler IPowerManagement.PowerOffDelayTimeChanged
		{
			add
			{
				// Only the first subscriber hooks the variable's Changed event, so it is attached
				// once; later subscribers are called at once with the current value, which the
				// first one does not get.
				if (this.powerOffDelayTimeChangedEvent == null)
				{
					this.powerOffDelayTimeChangedEvent += value;
					this.PowerOffDelayTimeInfo.Changed += new EventHandler(OnPowerOffDelayTimeChanged);
				}
				else
				{
					this.powerOffDelayTimeChangedEvent += value;
					value(this, new PowerOffDelayTimeChangedEventArgs(this.PowerOffDelayTimeInfo.ConvertToInt32()));
				}
			}
			remove
			{
				this.powerOffDelayTimeChangedEvent -= value;

				// Unhooks when the last subscriber leaves; a new EventHandler for the same method
				// and target compares equal, so the earlier hook is the one removed.
				if (this.powerOffDelayTimeChangedEvent == null)
				{
					this.PowerOffDelayTimeInfo.Changed -= new EventHandler(OnPowerOffDelayTimeChanged);
				}
			}
		}

		internal void OnPowerOffDelayTimeChanged(object sender, EventArgs args)
		{
			if (this.powerOffDelayTimeChangedEvent != null)
				this.powerOffDelayTimeChangedEvent(this, new PowerOffDelayTimeChangedEventArgs(this.PowerOffDelayTimeInfo.ConvertToInt32()));
		}

		int IPowerManagement.PowerOffDelayTime
		{
			get 
			{
				return this.PowerOffDelayTimeInfo.ConvertToInt32(true);
			}
			set 
			{
				// The first write captures the current value before overwriting it, so the default
				// keeps the value from before the change: delay 3, then set to 5, and
				// DefaultPowerOffDelayTime returns 3.
				if (defaultPowerOffDelayTime == -1)
				{
					defaultPowerOffDelayTime = this.PowerOffDelayTimeInfo.ConvertToInt32(true);
				}

				this.PowerOffDelayTimeInfo.RawValue = value;
			}
		}

		// Property DefaultPowerOffDelayTime
		int IPowerManagement.DefaultPowerOffDelayTime
		{
			get 
			{
				if (defaultPowerOffDelayTime == -1)
				{
					defaultPowerOffDelayTime = thisPowerManagement.PowerOffDelayTime;
				}

				return defaultPowerOffDelayTime;
			}
		}

		// Property PowerFail
		VariableInfo PowerFailInfo
		{
			get
			{
				if (!this.usedVariables.ContainsKey("$POWER_FAIL"))
				{
					this.usedVariables["$POWER_FAIL"] = this.krlVars["$POWER_FAIL"];
				}

				return this.usedVariables["$POWER_FAIL"] as VariableInfo;
			}
		}

		event PowerFailChangedEventHandler IPowerManagement.PowerFailChanged
		{
			add
			{
				// Same scheme as PowerOffDelayTimeChanged: the first subscriber hooks
				// $POWER_FAIL's Changed, and later ones get the current value at once.
				if (this.powerFailChangedEvent == null)
				{
					this.powerFailChangedEvent += value;
					this.PowerFailInfo.Changed += new EventHandler(OnPowerFailChanged);
				}
				else
				{
					this.powerFailChangedEvent += value;
					value(this, new PowerFailChangedEventArgs(this.PowerFailInfo.ConvertToBoolean()));
				}
			}
			remove
			{
				this.powerFailChangedEvent -= value;

				if (this.powerFailChangedEvent == null)
				{
					this.PowerFailInfo.Changed -= new EventHandler(OnPowerFailChanged);
				}
			}
		}

		internal void OnPowerFailChanged(object sender, EventArgs args)
		{
			if (this.powerFailChangedEvent != null)
				this.powerFailChangedEvent(this, new PowerFailChangedEventArgs(this.PowerFailInfo.ConvertToBoolean()));
		}

		bool IPowerManagement.PowerFail
		{
			get
			{
				return this.PowerFailInfo.ConvertToBoolean(true);
			}
		}

		private void SetPowerFail(bool value)
		{
			this.PowerFailInfo.RawValue = value;
		} 

		void IPowerManagement.ShutDown()
		{
			// Only a cold start without reboot goes through StartKRC; every other case uses the
			// COM service's Shutdown. If no StartKRC process is running, nothing is sent and no
			// fallback runs.
			if (thisPowerManagement.StartType == PowerStartTypes.Cold && !thisPowerManagement.Reboot)
			{
				string strMsg = "#StopKRC";
				// Prozessliste holen
				Process[] procs = Process.GetProcessesByName("StartKRC");
				if (procs.Length>0)
				{
					// Only the first matching process is messaged.
					IntPtr hStartKRC = procs[0].MainWindowHandle;
					COPYDATASTRUCT cd = new COPYDATASTRUCT();

					cd.dwData = new IntPtr(0xc207); // #StopKRC message
					// The ANSI copy is allocated with the COM task allocator and freed after
					// SendMessage returns.
					cd.lpData = Marshal.StringToCoTaskMemAnsi(strMsg);
					// Byte count plus one covers the terminating null that StringToCoTaskMemAnsi
					// writes: "#StopKRC" is 8 bytes, so cbData is 9.
					cd.cbData = System.Text.Encoding.ASCII.GetByteCount(strMsg) + 1;
					SendMessage(hStartKRC, WM_COPYDATA, 0, ref cd);
					Marshal.FreeCoTaskMem(cd.lpData);
				}
			}
			else
			{
				this.syncPowerOn.Shutdown();
			}
		}

		void IPowerManagement.ShutDown(bool reboot)
		{
			// Reboot is stored first because ShutDown reads it to pick its path; when PowerFail is
			// set, the flag is still written but no shutdown starts.
			thisPowerManagement.Reboot = reboot;

			if (!thisPowerManagement.PowerFail)
				thisPowerManagement.ShutDown();
		}

		PowerStartTypes IPowerManagement.StartType
		{
			get 
			{
				PowerStartTypes pst;
				bool reboot;
				GetStartType(out pst, out reboot);
				return pst;	
			}
			set 
			{
				PowerStartTypes curStartType;
				bool curReboot;
				GetStartType(out curStartType, out curReboot);
				// The current reboot flag is passed back unchanged so only the start type changes;
				// StartTypeChanged fires only on an actual change.
				if (value != curStartType)
				{
					SetStartType(value, curReboot);
					this.RaiseStartTypeChanged();
				}
			}
		}

		bool IPowerManagement.Reboot
		{
			get 
			{
				PowerStartTypes pst;
				bool reboot;
				GetStartType(out pst, out reboot);
				return reboot;
			}
			set 
			{
				PowerStartTypes curStartType;
				bool curReboot;
				GetStartType(out curStartType, out curReboot);
				// Writes back the current start type unchanged; unlike StartType, this raises no
				// event.
				if (value != curReboot)
					SetStartType(curStartType, value);
			}
		}

		private void GetStartType(out PowerStartTypes pst, out bool reboot)
		{
			// PST_COLD is only the initial value of the ref argument, and the service overwrites
			// it; the result is cast to PowerStartTypes by numeric value.
			PrimaryInterOp.Cross3Krc.EKPowerStartType _pst = PrimaryInterOp.Cross3Krc.EKPowerStartType.PST_COLD;
			reboot = false;
			try 
			{
				this.syncPowerOn.GetStartType(ref _pst, ref reboot);
				pst = (PowerStartTypes)_pst;
			}
			catch(System.Runtime.InteropServices.COMException ex)
			{
				// ComError.Handling turns a COM error into another exception, which is traced when
				// the error switch is on and then rethrown; other exceptions propagate unchanged.
				Exception e = ComError.Handling(this.syncPowerOn, ex);
				if (TraceSwitches.General.TraceError) Trace.Fail("IPowerManagement.GetStartType", e.Message);
				throw e;
			}
		}

		private void SetStartType(PowerStartTypes pst, bool reboot)
		{
			switch(pst)
			{
				// Unkown is sent as Cold, so the service never receives it.
				case PowerStartTypes.Unkown:
					pst = PowerStartTypes.Cold;
					break;
			}

			try
			{
				this.syncPowerOn.SetStartType( pst, reboot );
			}
			catch(System.Runtime.InteropServices.COMException ex)
			{
				Exception e = ComError.Handling(this.syncPowerOn, ex);
				if (TraceSwitches.General.TraceError) Trace.Fail("IPowerManagement.SetStartType", e.Message);
				throw e;
			}
		}

		#endregion
	}
}
