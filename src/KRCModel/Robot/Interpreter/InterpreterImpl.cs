/*
 * Wraps one robot program interpreter, chosen by its InterpreterTypes value, and exposes its
 * controller state through system variables and COM sync services. Control commands go straight to
 * a COM select service, and each COM failure is translated into a library exception, traced and
 * rethrown. State, mode, name, instruction pointer and runtime error are read from KRL variables
 * whose names depend on the interpreter type, and each VariableInfo is fetched once and cached.
 * The events hook a variable's Changed notification when their first handler is added and unhook
 * it when the last handler is removed. The three COM services are static and counted across all
 * instances.
 */
using System;
using System.Collections;

using PrimaryInterOp;
using BelneVel.KRCModel.Robot.Variables;
using PrimaryInterOp.Cross3Krc;
using System.Runtime.InteropServices;

namespace BelneVel.KRCModel.Robot.Interpreter
{
  /// <summary>
  /// Represents one single interpreter of the robot.
  /// </summary>
  public class InterpreterImpl: ModelElementImpl, IInterpreter
  {
    #region members

      private IKRLVariables           krlVars;
      /// <summary>
      /// Cache of VariableInfo objects keyed by variable name, filled lazily by the *Info
      /// properties so that hooking and unhooking Changed always target the same object; Dispose
      /// disposes the entries.
      /// </summary>
      private Hashtable               usedVariables = new Hashtable();

     #region static members

      /// <summary>
      /// These are static and shared by all interpreters. Whichever instance is created first
      /// obtains them, and the last live instance that is disposed releases them.
      /// </summary>
      internal static ICKSyncSelect2    syncSelect;
      internal static ICKSyncModule     syncModule;
      internal static ICKSyncMisc       syncMisc;
      /// <summary>
      /// Number of constructed instances not yet disposed with disposing true; when it reaches zero
      /// the shared services are released.
      /// </summary>
      private static int                instances;

      #endregion

      private InterpreterTypes          interpreterType;

      private ProgramStateChangedEventHandler programStateChangedEvent;
      private ProgramModeChangedEventHandler  programModeChanged;
      private ProgramNameChangedEventHandler  programNameChangedEvent;
      /// <summary>
      /// Last program name reported by OnProNameChanged, passed as the old name in the next
      /// notification; it starts empty.
      /// </summary>
      private string                          programName = string.Empty;
      private ProIPChangedEventHandler        runtimeError;
      private ProIPChangedEventHandler        proIPChanged;
      #endregion members

    #region constructor/destructor
    public InterpreterImpl(InterpretersImpl parent, InterpreterTypes type, IKRLVariables variables)
      : base(parent)
    {
      this.krlVars = variables;
      this.interpreterType = type;

      // Only the services that are still null are requested, so later instances reuse those
      // obtained earlier, and an instance created after the last one was disposed fetches them
      // again.
      if (syncSelect == null || syncModule == null || syncMisc == null)
      {
        KrcServiceFactory serviceFactory = new KrcServiceFactoryClass();
        if (syncSelect == null)
        {
          syncSelect = (ICKSyncSelect2)serviceFactory.GetService("WBC_KrcLib.SyncSelect", "InterpreterImpl");
        }
        if (syncModule == null)
        {
          syncModule = (ICKSyncModule)serviceFactory.GetService("WBC_KrcLib.SyncModule", "InterpreterImpl");
        }
        if (syncMisc == null)
        {
          syncMisc = (ICKSyncMisc)serviceFactory.GetService("WBC_KrcLib.SyncMisc", "InterpreterImpl");
        }
        // The factory is needed only to obtain the services, so its COM reference is released at
        // once.
        if (Marshal.IsComObject(serviceFactory))
          Marshal.ReleaseComObject(serviceFactory);
      }
      // Counted after the services are in place; Dispose decrements this count and releases the
      // services at zero.
      ++instances;
    }

    protected override void Dispose(bool disposing)
    {
      if (base.disposed)
        return;

      if (disposing)
      {
        // Each cached variable that implements IDisposable is disposed, and the cache is then set
        // to null, so the *Info properties must not be used after disposal.
        foreach (object infoObj in usedVariables.Values)
        {
          IDisposable info = infoObj as IDisposable;
          if (info != null)
            info.Dispose();
        }
        usedVariables = null;

        // The decrement happens only on explicit disposal; a call with disposing false leaves the
        // count and the shared services untouched.
        if (--instances == 0)
        {
          if (syncSelect != null)
          {
            if (Marshal.IsComObject(syncSelect))
              Marshal.ReleaseComObject(syncSelect);
            syncSelect = null;
          }
          if (syncModule != null)
          {
            if (Marshal.IsComObject(syncModule))
              Marshal.ReleaseComObject(syncModule);
            syncModule = null;
          }
          if (syncMisc != null)
          {
            if (Marshal.IsComObject(syncMisc))
              Marshal.ReleaseComObject(syncMisc);
            syncMisc = null;
          }
        }
        if (krlVars != null)
          krlVars = null;
      }
      base.Dispose(disposing);
    }


    #endregion constructor/destructor

    #region interface IInterpreter

    /// <summary>
    /// The IP type of the interpreter.
    /// </summary>
    InterpreterTypes IInterpreter.Type { get { return interpreterType; } }

    /// <summary>
    /// Asks the shared select service to cancel this interpreter's program. A COMException is
    /// translated through ComError.Handling with the service's IKSyncError view, reported with
    /// Trace.Fail when warning tracing is on, and the translated exception is thrown; Reset, Start,
    /// Stop and LinkList follow the same pattern.
    /// </summary>
    void IInterpreter.Cancel()
    {
      try
      {
        syncSelect.Cancel(interpreterType);
      }
      catch (COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Cancel", ex.Message);
        throw ex;
      }
    }

    void IInterpreter.Reset()
    {
      try
      {
        syncSelect.Reset(interpreterType);
      }
      catch (COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Reset", ex.Message);
        throw ex;
      }
    }

    void IInterpreter.Start()
    {
      try
      {
        syncSelect.Start(interpreterType);

      }
      catch (COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Start", ex.Message);
        throw ex;
      }
    }

    void IInterpreter.Stop()
    {
      try
      {
        syncSelect.Stop(interpreterType);
      }
      catch (COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Stop", ex.Message);
        throw ex;
      }
    }


    /// <summary>
    /// Fetches the program state variable from krlVars on first use and returns the cached object
    /// afterwards.
    /// </summary>
    private VariableInfo ProgramStateInfo
    {
      get
      {
        if (!usedVariables.ContainsKey(GetProStateVariableName()))
          usedVariables[GetProStateVariableName()] = krlVars[GetProStateVariableName()];
        return (VariableInfo)usedVariables[GetProStateVariableName()];
      }
    }

    /// <summary>
    /// Adding a handler does nothing for a type without a state variable, such as KCP. The first
    /// handler hooks the variable's Changed event, and each later handler is called once at once
    /// with the current state. Removing the last handler unhooks the method again, which works
    /// because delegate removal compares target and method.
    /// </summary>
    event ProgramStateChangedEventHandler IInterpreter.ProgramStateChanged
    {
      add
      {
        if (GetProStateVariableName() == string.Empty)
          return;
        if (programStateChangedEvent == null)
        {
          this.programStateChangedEvent += value;
          ProgramStateInfo.Changed += new EventHandler(OnProStateChanged);
        }
        else
        {
          this.programStateChangedEvent += value;
          value(this, new ProgramStateChangedEventArgs( ((IInterpreter) this).ProgramState));
        }
      }
      remove
      {
        programStateChangedEvent -= value;
        if (programStateChangedEvent == null)
          ProgramStateInfo.Changed -= new EventHandler(OnProStateChanged);
      }
    }
    /// <summary>
    /// Parses the cached variable's RawValue without calling Refresh and passes the parsed state to
    /// all state handlers.
    /// </summary>
    internal void OnProStateChanged(object sender, EventArgs args)
    {
      if (programStateChangedEvent != null)
        programStateChangedEvent(this, new ProgramStateChangedEventArgs(ParseProState(ProgramStateInfo.RawValue)));
    }

    /// <summary>
    /// Refreshes the variable before parsing, so the result reflects the controller's value at the
    /// time of the call; a type without a state variable yields UNKNOWN.
    /// </summary>
    ProStates IInterpreter.ProgramState
    {
      get
      {
        if (GetProStateVariableName() == string.Empty)
          return  ProStates.UNKNOWN;
        ProgramStateInfo.Refresh();
        return ParseProState(ProgramStateInfo.RawValue);
      }
    }
    /// <summary>
    /// Maps the raw KRL text to ProStates, for example "#P_STOP" to STOP; any text not listed gives
    /// UNKNOWN.
    /// </summary>
    private ProStates ParseProState(object strProState)
    {
      switch (strProState.ToString()) 
      {
        case "#P_FREE":
          return ProStates.FREE;
        case "#P_STOP":
          return ProStates.STOP;
        case "#P_RESET":
          return ProStates.RESET;
        case "#P_ACTIVE":
          return ProStates.ACTIVE;
        case "#P_END":
          return ProStates.END;
        default:
          return ProStates.UNKNOWN;
      }
    }
    /// <summary>
    /// Only CONTINUOUS and INTERPRETER have a state variable, with suffix 0 and 1; the empty name
    /// for other types makes the state members fall back to defaults.
    /// </summary>
    private string GetProStateVariableName()
    {
      switch (this.interpreterType)
      {
        case InterpreterTypes.CONTINUOUS:
          return "$PRO_STATE0";
        case InterpreterTypes.INTERPRETER:
          return "$PRO_STATE1";
        default:
          return "";
      }
    }

    private VariableInfo ProgramModeInfo
    {
      get
      {
        if (!usedVariables.ContainsKey(GetProModeVariableName()))
          usedVariables[GetProModeVariableName()] = krlVars[GetProModeVariableName()];
        return (VariableInfo)usedVariables[GetProModeVariableName()];
      }
    }
    /// <summary>
    /// Uses the same subscription pattern as ProgramStateChanged, but hooks the mode variable.
    /// </summary>
    event ProgramModeChangedEventHandler IInterpreter.ProgramModeChanged
    {
      add
      {
        if (GetProModeVariableName() == string.Empty) 
          return;
        if (programModeChanged == null)
        {
          this.programModeChanged += value;
          ProgramModeInfo.Changed += new EventHandler(OnProModeChanged);
        }
        else
        {
          this.programModeChanged += value;
          value(this, new ProgramModeChangedEventArgs(((IInterpreter)this).ProgramMode));
        }
      }
      remove
      {
        programModeChanged -= value;
        if (programModeChanged == null)
          ProgramModeInfo.Changed -= new EventHandler(OnProModeChanged);
      }
    }
    internal void OnProModeChanged(object sender, EventArgs args)
    {
      if (programModeChanged != null)
        programModeChanged(this, new ProgramModeChangedEventArgs(ParseProMode(ProgramModeInfo.RawValue)));
    }
    /// <summary>
    /// The getter refreshes and parses like ProgramState. The setter converts the enum back to KRL
    /// text, for example GO to "#GO", and writes it to the mode variable; for a type without one it
    /// does nothing.
    /// </summary>
    ProModes IInterpreter.ProgramMode
    {
      get
      {
        if (GetProModeVariableName() == string.Empty)
          return ProModes.UNKNOWN;
        ProgramModeInfo.Refresh();
        return ParseProMode(ProgramModeInfo.RawValue);
      }
      set
      {
        if (GetProModeVariableName() != string.Empty)
          ProgramModeInfo.RawValue = ParseProMode(value); 
      }
    }
    /// <summary>
    /// Converts KRL text to ProModes, for example "#BSTEP" to B_STEP; unlisted text gives UNKNOWN.
    /// </summary>
    private ProModes ParseProMode(object proMode)
    {
      switch (proMode.ToString())
      {
        case "#MSTEP":
          return ProModes.M_STEP;
        case "#ISTEP":
          return ProModes.I_STEP;
        case "#GO":
          return ProModes.GO;
        case "#BSTEP":
          return ProModes.B_STEP;
        default:
          return ProModes.UNKNOWN;
      }
    }
    private string ParseProMode(ProModes mode)
    {
      switch (mode)
      {
        case ProModes.B_STEP:
          return "#BSTEP";
        case ProModes.GO:
          return "#GO";
        case ProModes.I_STEP:
          return "#ISTEP";
        case ProModes.M_STEP:
          return "#MSTEP";
        default:
          return "#UNKNOWN";
      }
    }
    /// <summary>
    /// Follows the same 0/1 suffix scheme as the state variable; KCP has no mode variable.
    /// </summary>
    private string GetProModeVariableName()
    {
      switch (interpreterType)
      {
        case InterpreterTypes.CONTINUOUS:
          return "$PRO_MODE0";
        case InterpreterTypes.INTERPRETER:
          return "$PRO_MODE1";
        default:
          return "";
      }
    }

    private VariableInfo ProgramNameInfo
    {
      get
      {
        if (!usedVariables.ContainsKey(GetProNameVariableName()))
          usedVariables[GetProNameVariableName()] = krlVars[GetProNameVariableName()];
        return (VariableInfo)usedVariables[GetProNameVariableName()];
      }
    }
    /// <summary>
    /// Handlers added after the first are called at once with an empty old name and the current
    /// name read through ProgramName.
    /// </summary>
    event ProgramNameChangedEventHandler IInterpreter.ProgramNameChanged
    {
      add
      {
        if (GetProNameVariableName() == string.Empty)
          return;
        if (programNameChangedEvent == null)
        {
          this.programNameChangedEvent += value;
          ProgramNameInfo.Changed += new EventHandler(OnProNameChanged);
        }
        else
        {
          // fire event immediately
          this.programNameChangedEvent += value;
          value(this, new ProgramNameChangedEventArgs("", ((IInterpreter)this).ProgramName));
        }
      }
      remove
      {
        programNameChangedEvent -= value;
        if (programNameChangedEvent == null)
          ProgramNameInfo.Changed -= new EventHandler(OnProNameChanged);
      }
    }
    string IInterpreter.ProgramName
    {
      get
      {
        if (GetProNameVariableName() == string.Empty)
         return string.Empty;
        return ProgramNameInfo.ConvertToString(true);
      }
    }
    /// <summary>
    /// Passes the stored previous name together with the newly read one, then stores the new one,
    /// so each notification carries the name from the one before; the first carries an empty old
    /// name.
    /// </summary>
    internal void OnProNameChanged(object sender, EventArgs args)
    {
      if (programNameChangedEvent != null)
      {
        string newName = ProgramNameInfo.ConvertToString(false);
        programNameChangedEvent(this, new ProgramNameChangedEventArgs(programName, newName));
        programName = newName;
      }
    }
    /// <summary>
    /// Only CONTINUOUS and INTERPRETER have a program name variable; other types yield an empty
    /// name.
    /// </summary>
    private string GetProNameVariableName()
    {
      switch (interpreterType)
      {
        case InterpreterTypes.CONTINUOUS:
          return "$PRO_NAME0[]";
        case InterpreterTypes.INTERPRETER:
          return "$PRO_NAME1[]";
        default:
          return string.Empty;
      }
    }

    private VariableInfo RuntimeErrorInfo
    {
      get
      {
        if (!usedVariables.ContainsKey(RuntimeErrorVariableName))
          usedVariables[RuntimeErrorVariableName] = krlVars[RuntimeErrorVariableName];
        return (VariableInfo)usedVariables[RuntimeErrorVariableName];
      }
    }
    /// <summary>
    /// Unlike the other events, adding a handler here has no empty-name check and no immediate
    /// call; the first handler hooks the runtime error variable, which has a name for all three
    /// types.
    /// </summary>
    event ProIPChangedEventHandler IInterpreter.RuntimeError
    {
      add
      {
        if (runtimeError == null)
        {
          runtimeError += value;
          RuntimeErrorInfo.Changed += new EventHandler(OnRuntimeError);
        }
        else
        {
          runtimeError += value;
        }
      }
      remove
      {
        runtimeError -= value;
        if (runtimeError == null)
          RuntimeErrorInfo.Changed -= new EventHandler(OnRuntimeError);
      }
    }
    /// <summary>
    /// Reacts only when the flag reads true: handlers get arguments built from the refreshed
    /// instruction pointer and runtime data, and the flag is then written back to false so that a
    /// later true value is again a change.
    /// </summary>
    private void OnRuntimeError(object sender, EventArgs ea)
    {
      if (RuntimeErrorInfo.ConvertToBoolean(false))
      {
        if (runtimeError != null)
        {
          runtimeError(this, CreateProIPChangedEventArgs(true));
        }
        RuntimeErrorInfo.RawValue = false;
      }
    }

    /// <summary>
    /// KCP also has runtime error and runtime data variables, with suffix 2, unlike state, mode and
    /// name.
    /// </summary>
    private string RuntimeErrorVariableName
    {
      get
      {
        switch (interpreterType)
        {
          case InterpreterTypes.CONTINUOUS:
            return "$RUNTIME_ERROR0";
          case InterpreterTypes.INTERPRETER:
            return "$RUNTIME_ERROR1";
          case InterpreterTypes.KCP:
            return "$RUNTIME_ERROR2";
          default:
            return "";
        }
      }
    }

    /// <summary>
    /// For types without an instruction pointer variable nothing is cached, and the Hashtable
    /// lookup of the empty name returns null, so this property yields null.
    /// </summary>
    private VariableInfo ProIPInfo
    {
      get
      {
        if (!usedVariables.ContainsKey(GetProIPVariableName()) && (GetProIPVariableName() != string.Empty))
          usedVariables[GetProIPVariableName()] = krlVars[GetProIPVariableName()];
        return (VariableInfo)usedVariables[GetProIPVariableName()];
      }
    }
    /// <summary>
    /// Ignored for types without an instruction pointer variable; otherwise the first handler hooks
    /// its Changed event, and later handlers get no immediate call.
    /// </summary>
    event ProIPChangedEventHandler IInterpreter.ProIPChanged
    {
      add
      {
        string varName = GetProIPVariableName();
        if (varName == string.Empty)
          return;
        if (proIPChanged == null)
        {
          proIPChanged += value;
          ProIPInfo.Changed += new EventHandler(OnProIP);
        }
        else
        {
          proIPChanged += value;
        }
      }
      remove
      {
        // Checked before removal so that removing a handler when none is registered, as for types
        // whose add returned early, never touches the null ProIPInfo.
        bool needDeactivate = this.proIPChanged != null;
        this.proIPChanged -= value;
        if (needDeactivate && this.proIPChanged == null)
        {
          ProIPInfo.Changed -= new EventHandler(OnProIP);
        }
      }
    }
    /// <summary>
    /// Refreshes $PRO_IP and returns only the instruction pointer part of the parse; other types
    /// get null.
    /// </summary>
    ProcessInstructionPointer IInterpreter.ProIP
    {
      get
      {
        string proIPVariableName = GetProIPVariableName();
        if (proIPVariableName == string.Empty)
          return null;
        ProIPInfo.Refresh();
        ProcessInstructionPointer ip;
        CallerStackItem[] st;
        ProIPConverter.Parse(ProIPInfo.RawValue.ToString(), out ip, out st);
        return ip;
      }
    }
    private void OnProIP(object sender, EventArgs ea)
    {
      if (this.proIPChanged != null)
      {
        ProIPChangedEventArgs args = CreateProIPChangedEventArgs(false);
        // Each handler is invoked separately, so an exception from one is traced and the remaining
        // handlers still run.
        Delegate[] delegates = proIPChanged.GetInvocationList();
        foreach (Delegate del in delegates)
        {
          try
          {
            del.DynamicInvoke(new object[] { this, args });
          }
          catch (Exception exc)
          {
            if (TraceSwitches.General.TraceError)
              System.Diagnostics.Trace.WriteLine(string.Format("Invoke ProIPChangedEvent failed for {0}.{1}: {2}",
              del.Target, del.Method.Name, exc.Message));
          }
        }
      }
    }
    private string GetProIPVariableName()
    {
      switch (this.interpreterType)
      {
        case InterpreterTypes.CONTINUOUS:
          // die Umwandlung ist zwischen Variable $PRO_IP und Übergabeparameter
          // im Konverter unterschiedlich! (spez. CALL-Line)
          return string.Empty;
        case InterpreterTypes.INTERPRETER:
          return "$PRO_IP";
        default:
          return string.Empty;
      }
    }
    /// <summary>
    /// With runtimeError true, the instruction pointer (an empty string for types without one) and
    /// the runtime data are both refreshed and parsed together. With false, only the cached
    /// instruction pointer value is parsed, without a refresh; this path comes from OnProIP, which
    /// is hooked only when ProIPInfo exists.
    /// </summary>
    private ProIPChangedEventArgs CreateProIPChangedEventArgs(bool runtimeError)
    {
      CallerStackItem[] st;
      ProcessInstructionPointer ip;
      if (runtimeError)
      {
        string proIP = "";
        if (ProIPInfo != null)
        {
          proIP = ProIPInfo.Refresh().RawValue.ToString();
        }
        ProIPConverter.Parse(proIP,                                             //if ProIP not works (happens if called by Modulebegin) then empty string
            RuntimeDataInfo.Refresh().RawValue.ToString(), out ip, out st);    //refresh variables
      }
      else
        ProIPConverter.Parse(ProIPInfo.RawValue.ToString(), out ip, out st);
      return new ProIPChangedEventArgs(ip, st);
    }

    private VariableInfo RuntimeDataInfo
    {
      get
      {
        if (!usedVariables.ContainsKey(RuntimeDataVariableName))
          usedVariables[RuntimeDataVariableName] = krlVars[RuntimeDataVariableName];
        return (VariableInfo)usedVariables[RuntimeDataVariableName];
      }
    }
    private string RuntimeDataVariableName
    {
      get
      {
        switch (interpreterType)
        {
          case InterpreterTypes.CONTINUOUS:
            return "$RUNTIME_DATA0";
          case InterpreterTypes.INTERPRETER:
            return "$RUNTIME_DATA1";
          case InterpreterTypes.KCP:
            return "$RUNTIME_DATA2";
          default:
            return "";
        }
      }
    }

    /// <summary>
    /// Parses the same refreshed $PRO_IP value as ProIP but returns the caller stack; types without
    /// that variable get an empty array.
    /// </summary>
    CallerStackItem[] IInterpreter.CallerStack
    {
      get
      {
        CallerStackItem[] st;
        string proIPVariableName = GetProIPVariableName();
        if (proIPVariableName == string.Empty)
           return new CallerStackItem[0];
        ProIPInfo.Refresh();
        ProcessInstructionPointer ip;
        ProIPConverter.Parse(ProIPInfo.RawValue.ToString(), out ip, out st);
        return st;
      }
    }

    /// <summary>
    /// Asks the module service for the module dependency list of this interpreter type and casts
    /// the COM result to a string array.
    /// </summary>
    string[] IInterpreter.LinkList
    {
      get
      {
        try
        {
          return (string[])syncModule.ModuleDependenciesList(interpreterType);
        }
        catch (COMException exception)
        {
          Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)syncModule, exception);
          if (TraceSwitches.General.TraceWarning)
            System.Diagnostics.Trace.Fail("IInterpreter.LinkList", ex.Message);
          throw ex;
        }
      }
    }
    #endregion IInterpreter
}
}
