/*
 * Status-bar panel that shows the robot's name on the robot's own colour. The handler stores each
 * new name, and Refresh applies it. Refresh also chooses the text colour for readability: white on
 * dark backgrounds and black otherwise.
 */
using System.Collections.Specialized;
using System.Drawing;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;

namespace BelneVel.KRCPanelProvider
{
	internal class RobotNameContents : PanelContents
	{
		internal static RobotNameContents Create(NameValueCollection parameter)
		{
			return new RobotNameContents();
		}

		private RobotNameContents()
		{
			RobotImpl.Instance.RobotNameChanged += new RobotNameChangedEventHandler(OnRobotNameChanged);
		}

		protected override void Dispose(bool disposing)
		{
			RobotImpl.Instance.RobotNameChanged -= new RobotNameChangedEventHandler(OnRobotNameChanged);
			base.Dispose (disposing);
		}
		
		public override void Refresh()
		{
			Text = current;
			BackgroundColor = RobotImpl.Instance.Color;
			if(BackgroundColor != Color.Empty) {
				// GetBrightness returns the lightness from 0 to 1. For example, navy (0,0,128)
				// gives about 0.25, so the text turns white.
				if(BackgroundColor.GetBrightness() < 0.5) {
					ForegroundColor = Color.White;
				} else {
					ForegroundColor = Color.Black;
				}
			} else {
				// When the robot has no colour the background stays Color.Empty, and black text is
				// used.
				ForegroundColor = Color.Black;
			}
		}
		string current;
		private void OnRobotNameChanged(object sender, RobotNameChangedEventArgs ea)
		{
			current = ea.NewName;
		}
	}
}
