/*
 * Holds the state of one remote observation of one variable name: the handle needed to cancel it,
 * the last value delivered, and the subscribers to answers and errors. KRCVariableProxy keeps one
 * per name. Its OnSetInfo passes each result or KRCException to the matching RaiseSetInfoAnswer
 * overload. The proxy cancels the remote side once Observed turns false.
 */
namespace BelneVel.KRCModel.Robot.Variables {
	using System;
	using System.Diagnostics;
	using BelneVel.KRCModel;
	using BelneVel.KRCModel.AbstractImpl;
	using BelneVel.KRCModel.CrossKrc;
	using BelneVel.KRCModel.Messages;

    public class SetInfoObject {
        public enum SetInfoState {
            None,
            Ok,
            Error
        }

        internal SetInfoState State;
        internal IAsyncResult SetInfoResult;
        internal readonly object owner;
        internal readonly string VariableName;
        internal string LastValue;
        internal MessageData ErrorMessage;

        internal event SetInfoAnswerEventHandler SetInfoAnswer;
        internal event SetInfoAnswerEventHandler SetInfoError;

        public SetInfoObject(object owner, string variableName) {
            this.VariableName = variableName;
            if (TraceSwitches.General.TraceVerbose) Trace.WriteLine("SetInfoObject ctor: " + variableName);

            this.owner = owner;
        }

        internal bool Observed {
            get {
                if (this.SetInfoAnswer == null) return false;
                // A null event means no subscriber, so the result is false. The proxy uses this to
                // decide when to drop the entry and cancel.
                return (this.SetInfoAnswer.GetInvocationList().GetLength(0) > 0);
            }
        }

        internal void RaiseSetInfoAnswer(string strValue) {
            // State is set even with no subscriber. LastValue, which late subscribers receive at
            // once, is kept only while someone listens.
            this.State = SetInfoObject.SetInfoState.Ok;
            if (this.SetInfoAnswer != null) {
                try {
					LastValue = strValue;
                    SetInfoAnswerArgs args = new SetInfoAnswerArgs(strValue, VariableName);
                    SyncronizeCallback.Invoke(this.owner, this.SetInfoAnswer, new object[] { args });
                }
                catch (Exception ex) {
                    if (TraceSwitches.General.TraceError) Trace.Fail("SetInfoObject ICKCallbackVar.RaiseSetInfoAnswer " + this.VariableName, ex.Message);
                }
            }
        }

        internal void RaiseSetInfoAnswer(KRCException kex) {
            this.State = SetInfoObject.SetInfoState.Error;
            // The proxy adds and removes each callback on SetInfoAnswer and SetInfoError together,
            // so testing SetInfoAnswer here stands for the error subscribers too.
            if (this.SetInfoAnswer != null) {
                try {
                    SetInfoAnswerArgs args = new SetInfoAnswerArgs(kex, VariableName);
                    SyncronizeCallback.Invoke(this.owner, this.SetInfoError, new object[] { args });
                }
                catch (Exception ex) {
                    if (TraceSwitches.General.TraceError) Trace.Fail("SetInfoObject ICKCallbackVar.RaiseSetInfoAnswer " + this.VariableName, ex.Message);
                }
            }
        }
    }
}
