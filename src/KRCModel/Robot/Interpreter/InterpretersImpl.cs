/*
 * Groups the robot's three interpreters, created in the order CONTINUOUS, INTERPRETER, KCP, and
 * offers commands not tied to one interpreter. These commands use the static COM services of
 * InterpreterImpl, which exist because the constructor creates the interpreters first. The
 * RuntimeError event forwards runtime errors from all three interpreters through one subscription
 * per interpreter. Disposal first undoes outstanding DisableStart calls and then disposes the
 * interpreters, the last of which releases the shared services.
 */
using System;

using PrimaryInterOp;
using PrimaryInterOp.Cross3Krc;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.KRCModel;


namespace BelneVel.KRCModel.Robot.Interpreter
{
  ///<summary>
  /// Represents all interpreters of the robot.
  /// </summary>
  public class InterpretersImpl: ModelElementImpl, IInterpreters
  {
    #region members
    /// <summary> Array with all interpreters of the robot.</summary>
    private InterpreterImpl[]         interpreters;

    ///<summary>Save number of IO disable starts.</summary>
    private int                       countDisableStart;

    /// <summary>
    /// Handlers of the combined RuntimeError event.
    /// </summary>
    private ProIPChangedEventHandler  runtimeError;

    #endregion members

    #region constructor/destructor

    public InterpretersImpl(ModelElementImpl parent, BelneVel.KRCModel.Robot.Variables.IKRLVariables variables) 
      : base(parent)
    {
      this.interpreters = new InterpreterImpl[] {
                new InterpreterImpl(this, InterpreterTypes.CONTINUOUS, variables),
                new InterpreterImpl(this, InterpreterTypes.INTERPRETER, variables),
                new InterpreterImpl(this, InterpreterTypes.KCP, variables)
            };
    }

    protected override void Dispose(bool disposing)
    {
      if (base.disposed)
        return;

      if (disposing)
      {
        // Each pending disable is lifted while syncSelect still exists, because disposing the
        // interpreters below releases it. For example, a count of 2 leads to two calls with
        // disable false.
        while (countDisableStart > 0)
          ((IInterpreters)this).DisableStart(false, "");

        for (int i = 0; i < interpreters.Length; ++i)
        {
          // The last live interpreter's Dispose releases the shared static COM services and sets
          // them to null.
          interpreters[i].Dispose();
          interpreters[i] = null;
        }
      }
      base.Dispose(disposing);
    }

    #endregion constructor/destructor

    #region methods

    void IInterpreters.Run(string name, string parameter, bool forceRun)
    {
      try
      {
        InterpreterImpl.syncSelect.Run(name, parameter, forceRun);
      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)InterpreterImpl.syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Run", ex.Message);
        throw ex;
      }
    }

    void IInterpreters.Select(string name, string parameter, bool forceSelect)
    {
      try
      {
        InterpreterImpl.syncSelect.Select(name, parameter, forceSelect);
      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)InterpreterImpl.syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Select", ex.Message);
        throw ex;
      }
    }

    ///<summary>
    /// Disable pro active start/check IOs.
    /// </summary>
    /// <param name="disable"></param>
    /// <param name="errorMsg">If 'disable' true this is the error if an IO reset is
    /// required before pro start is permitted.</param>
    void IInterpreters.DisableStart(bool disable, string errorMsg)
    {
      try
      {
        InterpreterImpl.syncSelect.DisableStart(disable, errorMsg);
        // The counter changes only after the COM call succeeds and never drops below zero, so
        // Dispose knows how many disables are still outstanding.
        if (disable)
          ++countDisableStart;
        else if (countDisableStart > 0)
          --countDisableStart;
      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)InterpreterImpl.syncSelect, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.DisableStart", ex.Message);
        throw ex;
      }
    }

    /// <summary>
    /// Executes a program in any non-motion state.
    /// </summary>
    /// <param name="command"></param>
    void IInterpreters.Execute(string command)
    {
      try
      {
        InterpreterImpl.syncMisc.Execute(command);
      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        Exception ex = BelneVel.KRCModel.ComError.Handling((IKSyncError)InterpreterImpl.syncMisc, exception);
        if (TraceSwitches.General.TraceWarning)
          System.Diagnostics.Trace.Fail("IInterpreter.Execute", ex.Message);
        throw ex;
      }
    }

    #endregion methods

    #region interface IInterpreters

    /// <summary>
    /// Positions 0 to 2 follow the creation order; any other index throws IndexOutOfRangeException.
    /// </summary>
    IInterpreter IInterpreters.this[int index]
    {
      get { return interpreters[index]; }
    }

    /// <summary>
    /// Casts the type to an array index, so it relies on each InterpreterTypes value matching its
    /// position in the creation order.
    /// </summary>
    IInterpreter IInterpreters.this[InterpreterTypes type]
    {
      get
      {
        return interpreters[(int)type];
      }
    }

    event ProIPChangedEventHandler IInterpreters.RuntimeError
    {
      add
      {
        // Only the first handler subscribes to each interpreter's RuntimeError, and only removing
        // the last handler unsubscribes, so each interpreter's runtime error variable stays hooked
        // while any handler remains.
        bool firstHandler = (runtimeError == null);
        runtimeError += value;
        if (firstHandler)
        {
          for (int i = 0; i < interpreters.Length; i++)
          {
            ((IInterpreter)interpreters[i]).RuntimeError += new ProIPChangedEventHandler(OnRuntimeError);
          }
        }
      }
      remove
      {
        runtimeError -= value;
        if (runtimeError == null)
        {
          for (int i = 0; i < interpreters.Length; i++)
          {
            ((IInterpreter)interpreters[i]).RuntimeError -= new ProIPChangedEventHandler(OnRuntimeError);
          }
        }
      }
    }
    /// <summary>
    /// Forwards the reporting interpreter as sender, so handlers can tell which interpreter raised
    /// the error.
    /// </summary>
    private void OnRuntimeError(object sender, ProIPChangedEventArgs ea)
    {
      if (runtimeError != null)
      {
        runtimeError(sender, ea);
      }
    }

    #endregion interface IInterpreters
  }
}
