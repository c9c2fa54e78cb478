using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace BelneVel.KRCModel.Robot.Kcp
{
	/// <summary>
	/// Implementation of IKcp
	/// </summary>
	public class KcpImpl : ModelElementImpl, IKcp
	{
		/// <summary>
		/// contains the KcpKeyImpl instance
		/// </summary>
		KcpKeysImpl kcpKeys;

		/// <summary>
		/// Reference to the KRLVariables object, used by this class
		/// </summary>
		BelneVel.KRCModel.Robot.Variables.IKRLVariables variables;

		/// <summary>
		/// service object to establish a connection to the Kcp.
		/// </summary>
		ServiceController kcpService;

		#region constructor and destructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">parent model element</param>
		public KcpImpl(ModelElementImpl parent, Variables.IKRLVariables variables) : base(parent)
		{
			kcpKeys = new KcpKeysImpl(this);
			this.variables = variables;
		}

		/// <summary>
		/// Releases the System resouces
		/// </summary>
		/// <param name="disposing">flag for explicit release of all managed resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposed) return;
			if (disposing)
			{
				if (kcpKeys != null)
				{
					kcpKeys.Dispose();
					kcpKeys = null;
				}
				if (kcpService != null)
				{
					kcpService.Dispose();
					kcpService = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Services Section

		/// <summary>
		/// The command codes are bases; the 0 to 15 setting is added to them, so brightness 3 sends
		/// 179.
		/// </summary>
		public enum KcpServiceCommands
		{
			/// <summary>
			/// copmmand for service to set the contrast values
			/// </summary>
			SetContrast = 160,
			/// <summary>
			/// copmmand for service to set the brightness values
			/// </summary>
			SetBright = 176
		}
		internal ServiceController KcpService
		{
			get
			{
				// The service is looked up by exact, case sensitive name once and cached; a null
				// result is searched again on the next access. The controllers not kept are disposed.
				if (kcpService == null)
				{
					try
					{
						ServiceController[] services = ServiceController.GetServices();
						foreach (ServiceController service in services)
						{
							if (kcpService == null && String.Compare(service.ServiceName, "KcpService", StringComparison.Ordinal) == 0)
							{
								kcpService = service;
							}
							else
								service.Dispose();
						}
					}
					catch (Exception exc)
					{
						Trace.WriteLine(exc.Message + "\n" + exc.StackTrace);
					}
				}
				return kcpService;
			}
		}
		#endregion

		#region IKcp Members
		/// <summary>
		/// Is true, if Kcp is recognized on at least on slot
		/// </summary>
		bool IKcp.Connected
		{
			get { return variables["$KCP_CONNECT"].ConvertToBoolean(true); }
		}

		/// <summary>
		/// Brightness of Kcp screen, minimum 0 maximum 15
		/// </summary>
		int IKcp.Brightness
		{
			set // Command Value = Value + 176
			{
				// The KRL variable is written before the service command, so it changes even when
				// no service exists or the command fails.
				variables["$PHGBRIGHT"].ADSValue = new BelneVel.KRLDom.IntegerValue(value, null);
				
				try
				{
					if(KcpService != null)
					{
						this.KcpService.ExecuteCommand(CommandValue(KcpServiceCommands.SetBright, value));
					}
				}
				catch(Exception exc)
				{
					// Clearing the cache after a failure forces a new lookup on the next set.
					if (kcpService != null) kcpService.Dispose();
					kcpService = null;
					if(TraceSwitches.General.TraceError) Trace.Fail("IKcp.Brightness Set", exc.Message);
				}
			}
			get { return variables["$PHGBRIGHT"].ConvertToInt32(true);}
		}

		/// <summary>
		/// Contrast of Kcp screen, minimum 0 maximum 15
		/// </summary>
		int IKcp.Contrast
		{
			set // Command Value = Value + 160
			{
				variables["$PHGCONT"].ADSValue = new BelneVel.KRLDom.IntegerValue(value, null);

				try
				{
					if(KcpService != null)
					{
						this.KcpService.ExecuteCommand(CommandValue(KcpServiceCommands.SetContrast, value));
					}
				}
				catch(Exception exc)
				{
					if (kcpService != null) kcpService.Dispose();
					kcpService = null;
					if(TraceSwitches.General.TraceError) Trace.Fail("IKcp.Contrast Set", exc.Message);
				}
			}
			get { return variables["$PHGCONT"].ConvertToInt32(true);}
		}

		private int CommandValue(KcpServiceCommands cmd, int value)
		{
			// Clamps to 0 to 15 so the command never reaches the next command's range, for example
			// 20 becomes 15 and -2 becomes 0.
			int val = Math.Min(value, 15);
			val = Math.Max( val, 0);
			return val + (int)cmd;
		}

		/// <summary>
		/// Returns the Keys interface instance.
		/// </summary>
		IKcpKeys IKcp.Keys
		{
			get { return kcpKeys; }
		}

		#endregion
	}
}
