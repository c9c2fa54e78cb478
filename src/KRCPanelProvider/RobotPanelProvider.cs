/*
 * Maps a panel contents name to the Create factory of the matching PanelContents class and passes
 * the parameter collection through unchanged. The name is matched against PanelContentsNames
 * ignoring case, so "prostate" selects ProState. Any exception, whether from parsing the name or
 * from a Create call, yields null.
 */
using System;
using System.Collections.Specialized;
using BelneVel.KRCStatusBar;

namespace BelneVel.KRCPanelProvider
{
	/// <summary>
	/// Implementation of IPanelContentsProvider
	/// </summary>
	public sealed class RobotPanelProvider : IPanelContentsProvider
	{

		/// <summary>
		/// Member names are the accepted contents names, because Enum.Parse looks them up by name.
		/// </summary>
		private enum PanelContentsNames
		{
			ProState,
			ProName,
			ProIPName,
			DriveState,
			ModeOp,
			Override,
			RobotName,
			CurrentTool
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public RobotPanelProvider()
		{
		}

		#region IPanelContentsProvider Members

		/// <summary>
		/// Returns a new IPanelContents object, identified by <I>panelName</I>
		/// </summary>
		/// <param name="contentsName">object identifier</param>
		/// <param name="parameter">name-value collection for additional parameters</param>
		/// <returns> new instance of IPanelContents or
		/// <CODE>null</CODE> for IPanelObjectManager is ill-defined.
		/// </returns>
		public PanelContents GetPanelContents(string contentsName, NameValueCollection parameter)
		{
			PanelContents panelContents = null;

			// A null contentsName makes Enum.Parse throw ArgumentNullException, which also ends in
			// null.
			try
			{
				// Enum.Parse also accepts numeric strings, so "1" selects ProName, while an
				// unknown name throws ArgumentException.
				PanelContentsNames theName = (PanelContentsNames) Enum.Parse(typeof(PanelContentsNames) , contentsName, true);

				// A numeric string outside the defined values, such as "99", matches no case and
				// leaves panelContents null.
				switch(theName)
				{
					case PanelContentsNames.ProState:
						panelContents = ProStateContents.Create( parameter );
						break;

					case PanelContentsNames.ProName:
						panelContents = ProNameContents.Create( parameter );
						break;

					case PanelContentsNames.ProIPName:
						panelContents = ProIPNameContents.Create( parameter );
						break;

					case PanelContentsNames.DriveState:
						panelContents = DriveStateContents.Create( parameter );
						break;

					case PanelContentsNames.ModeOp:
						panelContents = ModeOpContents.Create( parameter );
						break;

					case PanelContentsNames.Override:
						panelContents = OverrideContents.Create( parameter );
						break;

					case PanelContentsNames.RobotName:
						panelContents = RobotNameContents.Create( parameter );
						break;

					case PanelContentsNames.CurrentTool:
						panelContents = CurrentToolContents.Create( parameter );
						break;
				}
			}
			catch(Exception)
			{
				return null;
			}

			return panelContents;
		}

		#endregion
    }
}
