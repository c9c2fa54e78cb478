/*
 * Status-bar panel that shows either the jog override or the program override as formatted text.
 * Create picks a mode from the "mode" parameter: PROG, JOG, or Auto for anything else. Auto
 * switches between the two values according to the robot's manual jog mode. The constructor
 * subscribes only to the events that mode needs. The handlers store the values and mark the panel
 * dirty only when the value on display has changed.
 */
using System;
using System.Collections.Specialized;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using System.Globalization;

namespace BelneVel.KRCPanelProvider
{
	internal class OverrideContents : PanelContents
	{
		private string formatJog;
		private string formatProg;
		private Modes mode;
		private bool showJog;
		private int currentJog;
		private int currentProg;

		internal static OverrideContents Create(NameValueCollection parameter)
		{
			string formatJog = "HOV={0}%";
			string formatProg = "POV={0}%";
			Modes mode = Modes.Auto;
			string format = parameter["format"];
			string modeText	= parameter["mode"];
			string[] formats;
			if(modeText != null) {
				// The mode text is compared case-insensitively, and a missing parameter keeps
				// Auto.
				switch(modeText.ToUpper(CultureInfo.InvariantCulture)) {
					case "PROG":
						mode = Modes.Prog;
						break;
					case "JOG": 
						mode = Modes.Jog;
						break;
					default:
						mode = Modes.Auto;
						break;
				}
			}
			if(format != null) {
				switch(mode) {
					case Modes.Jog:
						formatJog = format;
						break;
					case Modes.Prog:
						formatProg = format;
						break;
					default:
						// In Auto mode, a format with exactly two semicolon-separated parts gives
						// the jog and program formats, as in "H{0};P{0}". Any other format is used
						// for both.
						formats = format.Split(';');
						if(formats.Length == 2) {
							formatJog = formats[0];
							formatProg = formats[1];
						} else {
							formatJog = format;
							formatProg = format;
						}
						break;
				}
			}
			return new OverrideContents(formatJog, formatProg, mode);
		}

		private bool dirty = true;
		
		private OverrideContents(string formatJog, string formatProg, Modes mode)
		{
			this.formatJog = formatJog;
			this.formatProg = formatProg;
			this.mode = mode;
			switch(mode) {
				case Modes.Jog:
					showJog = true;
					RobotImpl.Instance.JogOverrideChanged += new OverrideChangedEventHandler(OnJogOverrideChanged);
					break;
				case Modes.Prog:
					showJog = false;
					RobotImpl.Instance.OverrideChanged += new OverrideChangedEventHandler(OnOverrideChanged);
					break;
				case Modes.Auto:
					// Auto mode shows the jog override whenever manual jog mode is anything other
					// than Disabled, and follows changes of that mode.
					showJog = RobotImpl.Instance.ManualJogMode != ManualJogModes.Disabled;
					RobotImpl.Instance.JogOverrideChanged += new OverrideChangedEventHandler(OnJogOverrideChanged);
					RobotImpl.Instance.OverrideChanged += new OverrideChangedEventHandler(OnOverrideChanged);
					RobotImpl.Instance.ManualJogModeChanged += new EventHandler(OnManualJogModeChanged);
					break;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			// All three handlers are removed whatever the mode, because the mode decides which of
			// them were added.
			RobotImpl.Instance.JogOverrideChanged -= new OverrideChangedEventHandler(OnJogOverrideChanged);
			RobotImpl.Instance.OverrideChanged -= new OverrideChangedEventHandler(OnOverrideChanged);
			RobotImpl.Instance.ManualJogModeChanged -= new EventHandler(OnManualJogModeChanged);
			base.Dispose (disposing);
		}
		
		
		public override void Refresh()
		{
			if(!dirty) return;
			if(showJog) {
				Text = string.Format(formatJog, this.currentJog);
			} else {
				Text = string.Format(formatProg, this.currentProg);
			}
		}
		
		private void OnJogOverrideChanged(object sender, OverrideChangedEventArgs ea)
		{
			currentJog = ea.NewOverride;
			// The stored value is always kept up to date, but the panel is only marked dirty if
			// this value is the one on display.
			if(showJog) dirty = true;
		}
		
		private void OnOverrideChanged(object sender, OverrideChangedEventArgs ea)
		{
			currentProg = ea.NewOverride;
			if(!showJog) dirty = true;
		}
		private void OnManualJogModeChanged(object sender, EventArgs ea)
		{
			dirty = true;
			// Switching between jog and program display needs a redraw even though neither
			// override value has changed.
			showJog = RobotImpl.Instance.ManualJogMode != ManualJogModes.Disabled;
		}
		
		private enum Modes
		{
			Prog,
			Jog,
			Auto
		}
	}
}
