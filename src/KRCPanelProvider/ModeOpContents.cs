/*
 * Status-bar panel that shows the robot's operating mode as one of five configurable labels. In T2
 * it can also flash or show a red alarm. Create reads the labels, the alarm switch and the flash
 * interval from the parameters. The event handler only stores the new mode, and Refresh applies
 * the label and the alarm colours. Flashing is timed inside Refresh, so the visible rate can never
 * be faster than the rate at which Refresh is called.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using System.Globalization;

namespace BelneVel.KRCPanelProvider
{
	internal class ModeOpContents : PanelContents
	{
		private bool alarmMode;
		private int flashRate;
		private string[] formats;
		private OperationModes current;
		
		internal static ModeOpContents Create(NameValueCollection parameter)
		{
			bool alarmMode = false;
			int flashRate = 500;
            
			string formatString = parameter["format"];
			// The labels follow the order T1, T2, Aut, Ext, unknown. A semicolon-separated format
			// is used only if it has exactly five parts; for example, "A;B;C" falls back to the
			// defaults.
			string[] formats = new string[]{"T1", "T2", "Aut", "Ext", "-?-"};
			if(formatString != null) {
				formats = formatString.Split(';');
				if(formats.Length != 5) {
					formats = new string[]{"T1", "T2", "Aut", "Ext", "-?-"};
				}
			}
			
			string alarm = parameter["alarm"];
			if(alarm != null) {
				// Alarm mode is turned on by "TRUE" in any letter case or by "1"; any other value
				// leaves it off.
				if(string.Compare("TRUE", alarm, StringComparison.OrdinalIgnoreCase) == 0 || "1" == alarm) {
					alarmMode = true;
				}
			}
			
			string flashString = parameter["flashRate"];
			if(flashString != null) {
				// The flash interval is in milliseconds and is parsed with the invariant culture.
				// Text that is not an integer makes int.Parse throw a FormatException from Create.
				flashRate = int.Parse(flashString, NumberStyles.Integer, CultureInfo.InvariantCulture);
			}
			return new ModeOpContents(formats, alarmMode, flashRate);
		}

		/// <summary>
		/// Time of the last flash toggle, which SetAlarm compares against the flash interval.
		/// </summary>
		DateTime last = DateTime.Now;
		
		private ModeOpContents(string[] formats, bool alarmMode, int flashRate)
		{
			this.formats = formats;
			this.alarmMode = alarmMode;
			this.flashRate = flashRate;
			RobotImpl.Instance.ModeOperationChanged += new ModeOperationChangedEventHandler(OnModeOperationChanged);
		}
		
		protected override void Dispose(bool disposing)
		{
			RobotImpl.Instance.ModeOperationChanged -= new ModeOperationChangedEventHandler(OnModeOperationChanged);
			base.Dispose(disposing);
		}
		public override void Refresh()
		{
			bool alarm = false;
			switch(current) {
				case OperationModes.T1:
					Text = formats[0];
					break;
				case OperationModes.T2:
					Text = formats[1];
					// T2 is the only mode that raises the alarm.
					alarm = true;
					break;
				case OperationModes.Aut:
					Text = formats[2];
					break;
				case OperationModes.Ext:
					Text = formats[3];
					break;
				default:
					Text = formats[4];
					break;
			}
			SetAlarm(alarm);
		}
		
		void SetAlarm(bool on)
		{
			// Without an alarm both colours return to Color.Empty.
			if(!on) {
				BorderColor = Color.Empty;
				BackgroundColor = Color.Empty;
			} else {
				if(alarmMode) {
					if(flashRate > 0) {
						DateTime now = DateTime.Now;
						// With a flashRate of 500, the border toggles at most once per Refresh,
						// and only after more than 500 ms have passed since the last toggle.
						if(now - last > TimeSpan.FromMilliseconds(flashRate)) {
							last = now;
							BorderColor = (BorderColor == Color.Red ? SystemColors.Control : Color.Red);
							BackgroundColor = (BorderColor == Color.Red ? SystemColors.Control : Color.Red);
						}
					} else {
						// A flashRate of zero or less gives a steady red instead of flashing.
						BorderColor = Color.Red;
						BackgroundColor = Color.Red;
					}
				}
			}
		}
		
		private void OnModeOperationChanged(object sender, ModeOperationChangedEventArgs ea)
		{
			current = ea.NewModeOp;
		}
	}
}
