namespace BelneVel.KRCModel.Robot.Variables {
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
    using System.Text.RegularExpressions;
	using BelneVel.KRCModel;
	using BelneVel.KRCModel.AbstractImpl;
	using BelneVel.KRCModel.CrossKrc;
	using BelneVel.KRCModel.Messages;

	/// <summary>
	/// Process-wide singleton. It keeps one SetInfoObject per upper-cased variable name, shared by
	/// all subscribers, so each variable is observed remotely only once.
	/// </summary>
	internal sealed class KRCVariableProxy : IDisposable {

		public static readonly KRCVariableProxy Instance = new KRCVariableProxy();

		/// <summary>
		/// Process isolated cache for variable identification
		/// </summary>
		private Hashtable setInfos = new Hashtable();

		/// <summary>
		/// public name of a variable starting with an alphabetic character optionanly followed by alphanumeric 
        /// characters consisting of alphanumeric characters and underscores.
        /// Sub variables of structures and less dimension of arrays ends with a number
        /// at index 0
		/// </summary>
		private Regex regexKRLName = new Regex(
			@"
				^
				 (
				 (?<KrcPath>
				    /(?:r1/)? (?<Module> [A-Z0-9_$]{1,24} (?:\.(?:src|sub|dat))? ) / 
				 ) 
				   |
				 (?<WinPath>
				    krc:\\ (?: [A-Z0-9_$]+ \\)* 
				              (?<Module> [A-Z0-9_$]{1,24} (?:\.(?:src|sub|dat))? ) \\ 
				 )
				 )?
				 
				 (?<VarName>
               (?:
               (?<SubName> 
                  [_$A-Z][_$0-9A-Z]{0,23} 
                           (?: \[ \s* (?: .*) (?: \s* ,\s* (?: .*) ){0,2} \s* \] )?) 
                  (\.(?= [_$A-Z]) )?
               )+
            )
				$", 
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | 
			RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace | 
			RegexOptions.CultureInvariant);

        #region Dispose pattern
        /// <summary>
        /// Private, so Instance is the only proxy.
        /// </summary>
        private KRCVariableProxy() {
		}

		private bool disposed = false;
		/// <summary>
		/// public implementation of Dispose pattern callable by consumers. 
		/// </summary>
		public void Dispose() {
			// Under the lock of the answer callbacks, so none of them meets a half cleared table.
			lock (this) Dispose(true);
			GC.SuppressFinalize(this);
		} 

		private void Dispose(bool disposing) {
			// This is here to avoid multiple disposes
			if (disposed) return;
			// Set before clean-up, so a second call or a re-entrant call returns at once.
			disposed = true;
			if (disposing && (setInfos != null)) {
				foreach (object setInfo in setInfos.Values) {
					SetInfoObject sis = setInfo as SetInfoObject;
					if (sis != null) {
						CancelSetInfoIntern(sis, true);
					}
				}
				setInfos.Clear();
				// After disposal the table is gone. Public methods and answer callbacks check disposed
				// or a null table first.
				setInfos = null;
			}
		} 

		~KRCVariableProxy() {
			// Do not re-create Dispose clean-up code here. 
			Dispose(false);
		}

        #endregion

        /// <summary>
        /// Example: "/R1/PROG/VAR" has length 12 and module "VAR" has length 3, so nLen is 9.
        /// Remove(8, 4) then leaves pathOnly "/R1/PROG". A bare name such as "$OV_PRO" gives nLen 0
        /// and an empty path. The syntax check here throws KRCException 1375 for a malformed name.
        /// </summary>
        public VarState GetVarState(string name) {
            string path = CheckVariableName(name, true);
            // the VarState(name) does NOT parse a variable name, 
            // so it can not concatenate module and name. It must be passed separately!
            string module = Path.GetFileName(path);
            string pathOnly = String.Empty;
            int nLen = path.Length - module.Length;
            if (nLen > 0) {
                pathOnly = path.Remove(nLen - 1, module.Length + 1);
            }
            // VarState is evaluated in the module context given by pathOnly, with only the last
            // segment quoted.
            string result = KrcVariableCommands.ShowVar(pathOnly, String.Format("VarState(\"{0}\")", module));
            return ConvertVarState(result);
        }

        /// <summary>
        /// Anything other than the two literal states, compared case-insensitively, is reported as
        /// Unknown.
        /// </summary>
        private VarState ConvertVarState(string value) {
            switch (value.ToUpper(CultureInfo.InvariantCulture)) {
                case "#DECLARED":
                    return VarState.Declared;
                case "#INITIALIZED":
                    return VarState.Initialized;
                default:
                    return VarState.Unknown;
            }
        }

		/// <summary>
		/// A leading '=' marks a raw expression: it is sent without a module and without any name
		/// check. Otherwise the name is only upper-cased and tested for emptiness, not matched
		/// against the regex. Returns an empty string after disposal.
		/// </summary>
		public string ShowVar(string name) {
			if (disposed) return String.Empty;
			try {
				string valueString = name.Trim();
				if (valueString.StartsWith("=", StringComparison.OrdinalIgnoreCase)) {
					// value = "=(value of $TOOL_OF[2])"
					return KrcVariableCommands.ShowVar(String.Empty, valueString.Substring(1));
				}
				else {
					valueString = CheckVariableName(valueString, false);
					return KrcVariableCommands.ShowVar(valueString);
				}
			}
            catch (KRCException ex) {
                if (TraceSwitches.General.TraceWarning) Trace.Fail("KRCVariableProxy ShowVar " + name, ex.Message);
                throw ex;
            }
			catch (Exception ex) {
				if (TraceSwitches.General.TraceError) Trace.Fail("KRCVariableProxy ShowVar " + name, ex.Message);
                throw ex;
			}
		}

        /// <summary>
        /// The path is passed unchanged, but '=' expressions always ignore it.
        /// </summary>
        public string ShowVar(string path, string name) {
            if (disposed) return String.Empty;
            try {
                string valueString = name.Trim();
                if (valueString.StartsWith("=", StringComparison.OrdinalIgnoreCase)) {
                    // value = "=(value of $TOOL_OF[2])"
                    return KrcVariableCommands.ShowVar(String.Empty, valueString.Substring(1));
                }
                else {
                    valueString = CheckVariableName(valueString, false);
                    return KrcVariableCommands.ShowVar(path, valueString);
                }
            }
            catch (KRCException ex) {
                if (TraceSwitches.General.TraceWarning) Trace.Fail("KRCVariableProxy ShowVar " + name, ex.Message);
                throw ex;
            }
            catch (Exception ex) {
                if (TraceSwitches.General.TraceError) Trace.Fail("KRCVariableProxy ShowVar " + name, ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Only the name is normalised; strValue is sent as given.
        /// </summary>
        public void SetVar(string name, string strValue) {
			if (disposed) return;
			try {
				string valueString = CheckVariableName(name, false);
				KrcVariableCommands.SetVar(valueString, strValue);
			}
			catch (KRCException ex) {
                if (TraceSwitches.General.TraceWarning) Trace.Fail("KRCVariableProxy SetVar " + name, ex.Message);
                throw ex;
			}
			catch (Exception ex) {
				if (TraceSwitches.General.TraceError) Trace.Fail("KRCVariableProxy SetVar " + name, ex.Message);
                throw ex;
			}
        }

		/// <summary>
		/// Converts the given variable name to upper case and checks that it is not empty.
		/// If checkSyntax is set, the name must match the KRL variable syntax:
		/// an optional module path (for example /r1/program1/ or krc:\r1\program1\)
		/// followed by the variable name, optionally with array indices and structure members.
		/// Throws a KRCException with message 1375 if the syntax check fails.
		/// </summary>
		public string CheckVariableName(string name, bool checkSyntax) {
			// We've seen wrong array indices like with FOLD IF t1+AXCTHRSTOPSTATE[0, 1] IS stop DO HALT ENDIF
			// only first dimension was tested with regex, the error was in the collapsed code section 1 earlier.
			// We would need different regex methods for each dimension!
			if (name == null)
				throw new ArgumentNullException("name");
			// The invariant culture keeps remote names and table keys independent of the user's
			// locale.
			string value = name.ToUpper(CultureInfo.InvariantCulture);
			if (value.Length == 0)
				throw new ArgumentException("The name must not be empty!", "name");
			if (checkSyntax && !this.regexKRLName.Match(value).Success) {
				MessageData md = new MessageDataImpl(MessageData.MessageTypes.Invariant, "MDL", 1375, "CrossMeld", "M_1375", new string[] { value }, new bool[1], DateTime.Now);
				throw new KRCException(md);
			}
			return value;
		}

		/// <summary>
		/// Starts a status observation of a given variable (call asynchronous READ_SETINFO remotely)
		/// </summary>
		/// <param name="name"></param>
		/// <param name="setInfoCallback"></param>
		public void StartSetInfo(string name, SetInfoAnswerEventHandler setInfoCallback, object owner) {
			if (disposed) return;
			if (setInfoCallback == null)
				throw new ArgumentNullException("setInfoCallback");

			string variableName = CheckVariableName(name, false);
			// GetVarState runs the full syntax check, so an invalid or undeclared variable throws
			// before anything is registered.
			if (this.GetVarState(variableName) == VarState.Unknown) {
				MessageData md = new MessageDataImpl(MessageData.MessageTypes.Invariant, "MDL", 1375, "CrossMeld", "M_1375", new string[] { variableName }, new bool[1], DateTime.Now);
				throw new KRCException(md);
			}
			try {
				// The lock keeps the table consistent with answer callbacks that remove an entry.
				lock (this) {
					// A second subscriber joins the existing observation and is called at once, on the
					// caller's thread, with the buffered value. That value is null if no answer has
					// arrived yet.
					if (this.setInfos.Contains(variableName)) {
						SetInfoObject setInfo = (SetInfoObject)this.setInfos[variableName];
						setInfo.SetInfoAnswer += setInfoCallback;
						setInfo.SetInfoError += setInfoCallback;

						// inform caller immediately with the buffered value
						setInfoCallback(owner, new SetInfoAnswerArgs(setInfo.LastValue, variableName));
					}
					else {
						SetInfoObject setInfo = new SetInfoObject(owner, variableName);
						setInfo.SetInfoAnswer += setInfoCallback;
						setInfo.SetInfoError += setInfoCallback;
						// setInfo is passed as the async state, and OnSetInfo recovers it from there
						// rather than from the table.
						this.setInfos[setInfo.VariableName] = setInfo;
						try {
							setInfo.SetInfoResult = KrcVariableCommands.StartSetInfo(setInfo.VariableName, SIO_DEFAULT, this.OnSetInfo, setInfo);
						}
						catch {
							// No remote observation runs: the entry goes, so the next StartSetInfo opens one.
							this.setInfos.Remove(setInfo.VariableName);
							throw;
						}
					}
				}
			}
            catch (KRCException ex) {
                throw ex;
            }
			catch (Exception ex) {
				if (TraceSwitches.General.TraceError) Trace.Fail("KRCVariableProxy StartSetInfo " + name, ex.Message);
                throw ex;
			}
        }

		/// <summary>
		/// The lock serialises answer callbacks with each other, with table changes and with Dispose.
		/// After a KRCException the entry is removed, unless the proxy was disposed, before the
		/// error is forwarded, so the next StartSetInfo opens a fresh remote observation. Other
		/// exceptions keep the entry.
		/// </summary>
		private void OnSetInfo(System.IAsyncResult ar) {
			lock(this) {
				SetInfoObject info = ar.AsyncState as SetInfoObject;
				if (info == null) return;
				try {
					info.RaiseSetInfoAnswer(KrcVariableCommands.GetSetInfoResult(ar));
				}
                catch (KRCException ex) {
                    if (TraceSwitches.General.TraceError) Trace.WriteLine("KRCVariableProxy OnSetInfo " + info.VariableName, ex.Message);
                    if (this.setInfos != null) this.setInfos.Remove(info.VariableName);
                    info.RaiseSetInfoAnswer(ex); //forward error to consumer
                }
				catch (Exception ex) {
                    if (TraceSwitches.General.TraceError) Trace.WriteLine("KRCVariableProxy OnSetInfo " + info.VariableName, ex.Message);
                }
			}
		}

		/// <summary>
		/// Cancels a status observation of a given variable with the last call asynchronous READ_INFOSETINFO remotely
		/// </summary>
		/// <param name="name"></param>
		public void CancelSetInfo(string name, SetInfoAnswerEventHandler setInfoCallback) {
			if (disposed) return;
			if (this.setInfos == null) return;
			if (name == null)
				throw new ArgumentNullException("name");
			if (setInfoCallback == null)
				throw new ArgumentNullException("setInfoCallback");
			string variableName = name.ToUpper(CultureInfo.InvariantCulture).Trim();
			if (variableName.Length == 0)
				throw new ArgumentException("The name must not be empty!", "name");
			lock (this) {
				if (this.setInfos.Contains(variableName)) {
					SetInfoObject setInfo = (SetInfoObject)this.setInfos[variableName];
					setInfo.SetInfoAnswer -= setInfoCallback;
					setInfo.SetInfoError -= setInfoCallback;
					if (!setInfo.Observed) {
						setInfos.Remove(setInfo.VariableName);
						CancelSetInfoIntern(setInfo, false);
					}
				}
			}
		}

		/// <summary>
		/// With force set, the remote request is cancelled even while handlers remain.
		/// </summary>
		private void CancelSetInfoIntern(SetInfoObject sio, bool force) {
			// Dispose forces the cancel after it has set disposed.
			if (disposed && !force) return;
			if (!sio.Observed || force) {
				try {
					if (TraceSwitches.General.TraceWarning && force)
						Trace.WriteLine("KRCVariableProxy CancelSetInfoIntern forced!: " + sio.VariableName);
					else if (TraceSwitches.General.TraceInfo)
						Trace.WriteLine("KRCVariableProxy CancelSetInfoIntern: " + sio.VariableName);
					KrcVariableCommands.CancelSetInfo(sio.SetInfoResult);
				}
				catch (Exception ex) {
					if (TraceSwitches.General.TraceError) Trace.Fail("KRCVariableProxy CancelSetInfoIntern " + sio.VariableName, ex.Message);
				}
			}
		}

        #region manage the results of setInfo

        private const int SIO_DEFAULT = 200;
        #endregion
    }

}
