/*
 * Status-bar panel that shows "I" with a lime background while the robot's drive state is on and a
 * red background otherwise. The event handler only stores the latest state, and Refresh applies
 * the colour later. Until the first event arrives the state is false, so the panel starts red.
 */
using System.Collections.Specialized;
using System.Drawing;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;

namespace BelneVel.KRCPanelProvider
{
	internal class DriveStateContents : PanelContents
	{
		private bool current;
		
		internal static DriveStateContents Create(NameValueCollection parameter)
		{
			return new DriveStateContents();
		}
		
		private DriveStateContents()
		{
			Text = "I";
			// The subscription is on the robot singleton, so Dispose must remove it again.
			RobotImpl.Instance.DriveStateChanged += new DriveStateChangedEventHandler(OnDriveStateChanged);
		}
		
		protected override void Dispose(bool disposing)
		{
			RobotImpl.Instance.DriveStateChanged -= new DriveStateChangedEventHandler(OnDriveStateChanged);
			base.Dispose(disposing);
		}
		
		public override void Refresh()
		{
			if(current) {
				BackgroundColor = Color.Lime;
			} else {
				BackgroundColor = Color.Red;
			}
		}
		private void OnDriveStateChanged(object sender, DriveStateChangedEventArgs ea)
		{
			current = ea.NewDriveState;
		}
	}
}
