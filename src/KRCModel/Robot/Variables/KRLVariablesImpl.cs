/*
 * Exposes KRL variables by name as VariableInfo objects that read, write and observe values
 * through the shared KRCVariableProxy. Each VariableInfoImpl keeps the last raw string it read or
 * wrote, and a parsed ADS value built from that string. The first Changed handler starts a remote
 * observation. Answers arrive in OnSetInfo, which updates the cached string and raises Changed.
 * Removing the last handler, or disposing, cancels the observation.
 */
namespace BelneVel.KRCModel.Robot.Variables {
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.ServiceProcess;
	using BelneVel.KRCModel;
	using BelneVel.KRCModel.AbstractImpl;
	using BelneVel.KRCModel.CrossKrc;
	using BelneVel.KRCModel.Messages;
    using BelneVel.KRLDom;
    using BelneVel.KRLDom.Parser;

	// Represents a set of variables mapped in the KRL program
	internal class KRLVariablesImpl : ModelElementImpl, IKRLVariables {

		internal KRLVariablesImpl(ModelElementImpl Parent) : base(Parent) {
		
		}

		VariableInfo IKRLVariables.this[string name] {
			// Builds a fresh VariableInfoImpl on every access, so two lookups of one name give
			// separate objects with separate caches. Nothing is read from the controller until a
			// value is asked for.
			get { return new VariableInfoImpl(name, this); }
		}

		string IKRLVariables.ShowExpression(string expression) {
			// The path is empty. Text starting with "=" has the rest sent as an expression; any
			// other text is upper-cased and sent as a variable name.
			return KRCVariableProxy.Instance.ShowVar(String.Empty, expression);
		}
    }

	internal class VariableInfoImpl: VariableInfo
	{
		private KRLVariablesImpl parent;
        private ADSVariable adsVariable;
		/// <summary>
		/// Null means not yet read, and RawValue fetches it on first use. lastText holds the string
		/// last parsed into adsVariable.Value.
		/// </summary>
		private string lastValue = null;
		private string lastText = string.Empty;

        public VariableInfoImpl(string name, KRLVariablesImpl parent) {
			this.parent = parent;
            adsVariable = new ADSVariable(name);
		}

		protected override void Dispose(bool disposing) {
			// An observation exists only while handlers remain. A new delegate to OnSetInfo equals
			// the one passed at subscription because target and method match, so the proxy can
			// remove it.
			if (disposing && changedHandler != null) { // exhausting the changedHandler event doesn't release the connection properly
				KRCVariableProxy.Instance.CancelSetInfo(this.Name, new SetInfoAnswerEventHandler(OnSetInfo));
                changedHandler = null;
			}
		}
		
		public override string Name { get { return adsVariable.Name; } }

        private event EventHandler changedHandler;

        public override event EventHandler Changed {
			add {
				if (disposed) return;
				// Only the first handler starts the remote observation, and later ones share it.
				// If the proxy already observes this name, it answers at once with its buffered
				// value.
				bool fromNull = changedHandler == null;
				this.changedHandler += value;
                if (fromNull) {
                    KRCVariableProxy.Instance.StartSetInfo(this.Name, new SetInfoAnswerEventHandler(OnSetInfo), this);
                }
			}
			remove {
                if (changedHandler != null) {
                    this.changedHandler -= value;
                    // When the last handler leaves, the proxy's observation of this name is
                    // released.
                    if (changedHandler == null) {
                        KRCVariableProxy.Instance.CancelSetInfo(this.Name, new SetInfoAnswerEventHandler(OnSetInfo));
                    }
                }
			}
		}

		private void OnSetInfo(object sender, SetInfoAnswerArgs args) {
			try {
				// On success the value is cached and Changed is raised. On error the message goes
				// into the model's message list when the root is an IKRCModel.
				if (args.Exception == null) {
					this.lastValue = args.Value;
					this.RaiseChanged();
				}
				else {
					IKRCModel krcModel = this.parent.Root as IKRCModel;
					if (krcModel != null) krcModel.Messages.Add(args.Exception.MessageData);
				}
			}
			catch (Exception ex) {
				if (TraceSwitches.General.TraceError) Trace.Fail("VariableInfoImpl OnSetInfo",  ex.Message);
			}
		}

		private void RaiseChanged() {
            if (changedHandler != null && !disposed) {
                // Each handler is called on its own, so a throwing subscriber is traced and the
                // rest still run.
                foreach (Delegate del in changedHandler.GetInvocationList()) {
                    try {
                        del.DynamicInvoke(this, EventArgs.Empty);
                    }
                    catch (Exception ex) {
                        if (TraceSwitches.General.TraceError) 
                            Trace.WriteLine(String.Format("VariableInfo RaiseChanged failed for {0}.{1}: {2}", del.Target, del.Method.Name, ex.Message));
                    }
                }
            }
		}

		public override object ConvertTo(Type type, bool refresh) {
			if (refresh) this.Refresh();
			// Uses the invariant format, so "3.5" converts to the double 3.5 whatever the local
			// culture.
			return Convert.ChangeType(this.RawValue, type, NumberFormatInfo.InvariantInfo);
		}

		public override VariableInfo Refresh() {
			this.lastValue = KRCVariableProxy.Instance.ShowVar(this.Name);
			return this;
		}

		public override object RawValue {
			get {
				if (this.lastValue == null) {
					this.Refresh();
				}
				return this.lastValue;
			}
			set {
                string str = Convert.ToString(value, NumberFormatInfo.InvariantInfo);
                KRCVariableProxy.Instance.SetVar(this.Name, str);
				// The written string becomes the cache without being read back.
				this.lastValue = str;
			}
		}

		public override ADSValue ADSValue {
            get {
                // Reparses only when the raw text differs from the last parsed text or nothing was
                // parsed yet. Reading RawValue here may itself query the controller.
                if ((lastText != RawValue.ToString()) || (adsVariable.Value == null)) {
                    lastText = RawValue.ToString();
                    adsVariable.Value = ADSParser.Parse(lastText);
                }
                return adsVariable.Value;
            }
            set {
                adsVariable.Value = value;
                // Writes the value's ADS string to the controller through RawValue, which also
                // updates the cached raw string.
                RawValue = adsVariable.Value.ToADSString();
            }
        }
	}

}
