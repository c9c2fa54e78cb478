using System;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Messages;

namespace BelneVel.KRCModel.Robot.Kcp
{
	/// <summary>
	/// class represents the callback interface of the COM-Component WBC_KrcLib.AsyncKcpKey
	/// for asynchron method calls.
	/// </summary>
	internal class AsyncKcpKeyCallback : 
		PrimaryInterOp.Cross3Krc.ICKCallbackKcpKey,
		PrimaryInterOp.Cross3Krc.IKCallbackError
	{
		/// <summary>
		/// May be null; errors are then ignored.
		/// </summary>
		private IKRCModel krcModel;

		/// <summary>
		/// Constructor for asynchron KRCModel.Robot.Kcp.KcpKeys method calls.
		/// </summary>
		/// <param name="model">KRC Model</param>
		public AsyncKcpKeyCallback(IKRCModel model)
		{
			krcModel = model;
		}

		#region ICKCallbackKcpKey Members

		/// <summary>
		/// Called from the Key interface, when error occured during
		/// asynchron method calls
		/// </summary>
		/// <param name="nID">always 1</param>
		/// <param name="pErrorData">reference to messagedata.xml entry</param>
		public void OnError(int nID, ref PrimaryInterOp.Cross3Krc.TKMessage pErrorData)
		{
			try
			{
				if(krcModel != null)
				{
					// Callback errors become model messages, and exceptions are only traced so
					// none return to the COM caller.
					krcModel.Messages.Add( new BelneVel.KRCModel.Messages.MessageDataImpl(pErrorData) );
				}
			}
			catch(Exception exc)
			{
				if(TraceSwitches.General.TraceError) System.Diagnostics.Trace.Fail("KcpKeys ICKCallbackVar.OnError", exc.Message);
			}
		}
		public void OnDialog(int nID, ref PrimaryInterOp.Cross3Krc.TKDialog pDialogData)
		{
			// nothing
		}
		public void OnMove(int nJobId)
		{
			// nothing
		}
		public void OnMove6D(int nJobId)
		{
			// nothing
		}
		public void OnStart(int nJobId)
		{
			// nothing
		}
		public void OnStop(int nJobId)
		{
			// nothing
		}

		#endregion
	}
}
