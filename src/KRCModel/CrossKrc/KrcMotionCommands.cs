/*
 * Builds a KRL motion statement by putting the motion keyword and a space in front of the caller's
 * position text, then hands it to one controller motion service. That service is held in a static
 * field and is shared by every caller. It is fetched on the first move and reused for the rest of
 * the process.
 */
using System;
using System.Runtime.InteropServices;
using PrimaryInterOp.Cross3Krc;

namespace BelneVel.KRCModel.CrossKrc
{
	/// <summary>
	/// Sends one KRL motion statement to the controller's motion service.
	/// </summary>
	public sealed class KrcMotionCommands
	{
		/// <summary>
		/// Stays null until the first move, then holds the service for good; nothing here releases
		/// it.
		/// </summary>
		private static ICKSyncMotion syncMotion;

		private KrcMotionCommands()
		{
		}

		public static void Ptp(string position)
		{
			// For example, Ptp("{A1 5}") sends "PTP {A1 5}"; the position text is not checked
			// here.
			Move("PTP " + position);
		}

		public static void Lin(string position)
		{
			Move("LIN " + position);
		}

		public static void PtpRel(string position)
		{
			Move("PTP_REL " + position);
		}

		public static void LinRel(string position)
		{
			Move("LIN_REL " + position);
		}

		private static ICKSyncMotion SyncMotion
		{
			get
			{
				if (syncMotion == null)
				{
					KrcServiceFactoryClass factory = new KrcServiceFactoryClass();
					// The factory is needed only to obtain the service, so it is released at once
					// while the service itself stays cached.
					syncMotion = (ICKSyncMotion)factory.GetService("WBC_KrcLib.SyncMotion", "KrcMotionCommands");
					if (Marshal.IsComObject(factory))
						Marshal.ReleaseComObject(factory);
				}
				return syncMotion;
			}
		}

		private static void Move(string statement)
		{
			try
			{
				SyncMotion.Move(statement);
			}
			catch (COMException exception)
			{
				// A failing call hands the service and the COM error to ComError.Handling and
				// throws what that returns in place of the raw COMException.
				throw ComError.Handling(SyncMotion, exception);
			}
		}
	}
}
