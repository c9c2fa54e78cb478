using System;
using System.Diagnostics;
using System.Collections;
using System.Globalization;

using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.KRCModel.Robot.IOControl
{
	using CrossKrc = PrimaryInterOp.Cross3Krc;

	/// <summary>
	/// Implementation for IO Control
	/// </summary>
	public class IOControlImpl : ModelElementImpl, IIOControl
	{
		/// <summary>
		/// IO control interface object for KRC
		/// </summary>
		private CrossKrc.ICKSyncIo syncIO;
		/// <summary>
		/// Variables in use
		/// </summary>
		private Hashtable usedVariables = new Hashtable();
		/// <summary>
		/// IKRLVariables for driver variables
		/// </summary>
		private IKRLVariables krlVars; 
		
		/// <summary>
		/// Status of SerialLogging
		/// </summary>
		private bool serialLoggingState;
		/// <summary>
		/// EventHandler for SerialLoggingStateChanged
		/// </summary>
		private EventHandler serialLoggingStateChangedEvent;

		/// <summary>
		/// DriverUsedChanged event handler delegate
		/// </summary>
		private DriverUsedChangedEventHandler driverUsedChangedEvent;
		/// <summary>
		/// DriverStateChanged event handler delegate
		/// </summary>
		private DriverStateChangedEventHandler driverStateChangedEvent;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">parent element object</param>
		/// <param name="variables">IKRLVariables object</param>
		public IOControlImpl(ModelElementImpl parent, IKRLVariables variables) : base(parent)
		{
			// The variables are only borrowed; Dispose drops the reference without disposing them.
			krlVars = variables;

			// Init the Cross3Krc
			CrossKrc.KrcServiceFactory factory = new CrossKrc.KrcServiceFactoryClass();
			this.syncIO = (CrossKrc.ICKSyncIo)factory.GetService("WBC_KrcLib.SyncIo", "IOControlImpl");
			// The factory is needed only to get the service, so its COM reference is released at
			// once.
			if (System.Runtime.InteropServices.Marshal.IsComObject(factory))
				System.Runtime.InteropServices.Marshal.ReleaseComObject(factory);
			factory = null;
			serialLoggingState = false;
			// Logging is switched off at startup so the driver matches the cached false state; a
			// COM failure here makes the constructor throw.
			SetSerialLogging(serialLoggingState);
		}

		/// <summary>
		/// IDisposable.Dispose implementation
		/// </summary>
		/// <param name="disposing">flag for explicit release of all managed resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposed) return;

			if (disposing)
			{
				// release variables
				foreach (object obj in usedVariables.Values)
				{
					IDisposable disp = obj as IDisposable;
					if (disp != null)
						disp.Dispose();
				}
				usedVariables = null;

				if (syncIO != null)
				{
					// release COM Object
					if (System.Runtime.InteropServices.Marshal.IsComObject(syncIO))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(syncIO);
					syncIO = null;
				}

				if (krlVars != null)
				{
					krlVars = null;
				}
			}

			base.Dispose(disposing);
		}

		#region IIOControl members

		/// <summary>
		/// Implementation of IIOControl.Reload()
		/// </summary>
		void IIOControl.Reload()
		{
			try
			{
				// -1 as the driver argument applies the command to no single driver.
				syncIO.IoControl(CrossKrc.EKIOControl.ikioReload, -1, 0);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				Exception me = BelneVel.KRCModel.ComError.Handling(syncIO, exc);
				if (TraceSwitches.General.TraceWarning) Trace.Fail("Reload", me.Message);
				throw(me);
			}
		}

		/// <summary>
		/// Implementation of IIOControl.Restart()
		/// </summary>
		void IIOControl.Restart(int driver)
		{
			try
			{
				syncIO.IoControl(CrossKrc.EKIOControl.ikioStartDriver, driver, 0);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				Exception me = BelneVel.KRCModel.ComError.Handling(syncIO, exc);
				if (TraceSwitches.General.TraceWarning) Trace.Fail("Restart", me.Message);
				throw(me);
			}
		}

		/// <summary>
		/// Implementation of IIOControl.SnapShot()
		/// </summary>
		void IIOControl.SnapShot()
		{
			try
			{
				syncIO.IoControl(CrossKrc.EKIOControl.ikioSnapShot, -1, 0);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				Exception me = BelneVel.KRCModel.ComError.Handling(syncIO, exc);
				if (TraceSwitches.General.TraceWarning) Trace.Fail("SnapShot", me.Message);
				throw(me);
			}
		}

		/// <summary>
		/// Implementation of IIOControl.ReconfigMotionDriver()
		/// </summary>
		void IIOControl.ReconfigMotionDriver()
		{
			try
			{
				syncIO.IoControl(CrossKrc.EKIOControl.ikioReconfMotionDriver, -1, 0);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				Exception me = BelneVel.KRCModel.ComError.Handling(syncIO, exc);
				if (TraceSwitches.General.TraceWarning) Trace.Fail("ReconfigMotionDriver", me.Message);
				throw(me);
			}
		}
		
		/// <summary>
		/// Switch serial abt logging on or off
		/// </summary>
		/// <param name="on">set on or off</param>
		private void SetSerialLogging(bool on)
		{
 			try
 			{
 				syncIO.IoControl(CrossKrc.EKIOControl.ikioSetIsSerialLoggingOn, -1, on ? 1 : 0);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				Exception me = BelneVel.KRCModel.ComError.Handling(syncIO, exc);
				if (TraceSwitches.General.TraceWarning) Trace.Fail("SetSerialLogging", me.Message);
				throw(me);
			}
		}

		/// <summary>
		/// Implementation of IIOControl.SerialLoggingState
		/// </summary>
		bool IIOControl.SerialLoggingState
		{
			get
			{
				return serialLoggingState;
			}
			set
			{
				// The driver is called and the event raised only on an actual change.
				if (serialLoggingState != value)
				{
					// The cached state changes only once the driver took it.
					SetSerialLogging(value);
					serialLoggingState = value;
					if (serialLoggingStateChangedEvent != null)
					{
						serialLoggingStateChangedEvent(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Implementation of IIOControl.SerialLoggingStateChanged
		/// </summary>
		event EventHandler IIOControl.SerialLoggingStateChanged
		{
			add
			{
				serialLoggingStateChangedEvent += value;
			}
			remove
			{
				serialLoggingStateChangedEvent -= value;
			}
		}

		/// <summary>
		/// Implementation of IIOControl.IOControl(SerialReset).
		/// Performs a serial reset.
		/// </summary>
		void IIOControl.SerialReset()
		{
			try
			{
				syncIO.IoControl(CrossKrc.EKIOControl.ikioResetSerial, -1, 0);
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				Exception me = BelneVel.KRCModel.ComError.Handling(syncIO, exc);
				if (TraceSwitches.General.TraceWarning) Trace.Fail("IIOControl.SerialReset", me.Message);
				throw(me);
			}
		}

		/// <summary>
		/// Encapsulation of IIOControl.$BUS_USED
		/// </summary>
		private VariableInfo DriverUsedInfo
		{
			get
			{
				// Each variable is looked up once and then kept in usedVariables until Dispose.
				if (!usedVariables.ContainsKey("$BUS_USED"))
				{
					usedVariables["$BUS_USED"] = krlVars["$BUS_USED"];
				}
				return (VariableInfo)usedVariables["$BUS_USED"];
			}
		}

		/// <summary>
		/// Implementation of IIOControl.DriverUsedChanged<br>
		/// if added, variable $BUS_USED is monitored forever!
		/// </summary>
		event DriverUsedChangedEventHandler IIOControl.DriverUsedChanged
		{
			add
			{
				// Only the first subscriber attaches to $BUS_USED changes; later ones get the
				// current value at once, but the first one does not.
				if (driverUsedChangedEvent == null)
				{
					driverUsedChangedEvent += value;
					DriverUsedInfo.Changed += new EventHandler(OnDriverUsedChanged);
				}
				else
				{
					driverUsedChangedEvent += value;
					value(this, new DriverUsedChangedEventArgs(((IIOControl)this).DriverUsed));
				}
			}
			remove
			{
				driverUsedChangedEvent -= value;
				// The variable handler is detached only when the last subscriber is gone.
				if (driverUsedChangedEvent == null)
				{
					DriverUsedInfo.Changed -= new EventHandler(OnDriverUsedChanged);
				}
			}
		}

		/// <summary>
		/// Event handler for changes on IIOControl.$BUS_USED
		/// </summary>
		/// <param name="sender">changed object</param>
		/// <param name="args">arguments of change event</param>
		internal void OnDriverUsedChanged(object sender, EventArgs args)
		{
			if (driverUsedChangedEvent != null)
			{
				driverUsedChangedEvent(this, new DriverUsedChangedEventArgs( ParseBoolString(DriverUsedInfo.RawValue) ) );
			}
		}

		/// <summary>
		/// Implementation of IIOControl.DriverUsed
		/// </summary>
		bool[] IIOControl.DriverUsed
		{
			get
			{
				DriverUsedInfo.Refresh();
				return ParseBoolString(DriverUsedInfo.RawValue);
			}
		}
		
		/// <summary>
		/// Encapsulation of IIOControl.$BUS_STATE
		/// </summary>
		private VariableInfo DriverStateInfo
		{
			get
			{
				if (!usedVariables.ContainsKey("$BUS_STATE"))
				{
					usedVariables["$BUS_STATE"] = krlVars["$BUS_STATE"];
				}
				return (VariableInfo)usedVariables["$BUS_STATE"];
			}
		}
		
		/// <summary>
		/// Implementation of IIOControl.DriverStateChanged<br>
		/// if added, variable $BUS_STATE is monitored forever!
		/// </summary>
		event DriverStateChangedEventHandler IIOControl.DriverStateChanged
		{
			add
			{
				if (driverStateChangedEvent == null)
				{
					driverStateChangedEvent += value;
					DriverStateInfo.Changed += new EventHandler(OnDriverStateChanged);
				}
				else
				{
					driverStateChangedEvent += value;
					value(this, new DriverStateChangedEventArgs(((IIOControl)this).DriverState));
				}
			}
			remove 
			{ 
				driverStateChangedEvent -= value;
				if (driverStateChangedEvent == null)
				{
					DriverStateInfo.Changed -= new EventHandler(OnDriverStateChanged);
				}
			}
		}

		/// <summary>
		/// Event handler for changes on IIOControl.$BUS_STATE
		/// </summary>
		/// <param name="sender">changed object</param>
		/// <param name="args">arguments of change event</param>
		internal void OnDriverStateChanged(object sender, EventArgs args)
		{
			if (driverStateChangedEvent != null)
			{
				driverStateChangedEvent(this, new DriverStateChangedEventArgs(ParseBoolString(DriverStateInfo.RawValue)));
			}
		}
		
		/// <summary>
		/// Implementation of IIOControl.DriverState
		/// </summary>
		bool[] IIOControl.DriverState
		{
			get
			{
				// Refresh is called before reading so the state is current and not a cached value.
				DriverStateInfo.Refresh();
				return ParseBoolString(DriverStateInfo.RawValue);
			}
		}
		#endregion

		#region parsing the bus driver states

		/// <summary>
		/// Parse the driver variable string $BUS_STATE.
		/// </summary>
		/// <param name="strBool">unparsed variable string</param>
		/// <returns></returns>
		private bool[] ParseBoolString(object strBool)
		{
			// The value is a decimal unsigned integer; bit i becomes entry i, so 5 gives true at
			// index 0 and 2. Negative or non-numeric text throws.
			uint uintBool = uint.Parse(strBool.ToString(), CultureInfo.InvariantCulture);
			bool[] boolArray = new bool[32];
 
			for(int i = 0; i < boolArray.Length; i++)
			{
				boolArray[i] = (uintBool & 1)==0 ? false : true;
				uintBool >>= 1;
			}
 
			return boolArray;
		}

		#endregion
	}
}
