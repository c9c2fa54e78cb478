using System;
using PrimaryInterOp.Cross3Krc;
using BelneVel.KrcEventLog;

namespace BelneVel.KRCModel.Robot.Kcp
{
	/// <summary>
	/// Implementation of IKcpKeys
	/// </summary>
	public class KcpKeysImpl : ModelElementImpl, IKcpKeys
	{

		#region member variables

		/// <summary>
		/// Reference to the ICKAsyncKcpKey instance
		/// </summary>
		protected ICKAsyncKcpKey iAsyncKcpKey;

		/// <summary>
		/// Reference to Log instance for KcpKeys logging
		/// </summary>
		protected Log logBook;

		#endregion

		#region constructor and destructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">parent model element</param>
		public KcpKeysImpl(ModelElementImpl parent) : base(parent)
		{
			// logbook infos for KRC Logbook view
			KrcServiceFactory factory = new KrcServiceFactoryClass();
			// With as, a service of another type leaves iAsyncKcpKey null, and every key call then
			// throws NullReferenceException.
			iAsyncKcpKey = factory.GetService("WBC_KrcLib.AsyncKcpKey", "BelneVel.KRCModel.Robot.Kcp.KcpKeys") as ICKAsyncKcpKey;
			if (System.Runtime.InteropServices.Marshal.IsComObject(factory))
				System.Runtime.InteropServices.Marshal.ReleaseComObject(factory);
			factory = null;
			logBook = new Log("KcpKeys");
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
				if(logBook != null)
				{
					logBook.Dispose();
				}
				GC.SuppressFinalize(this);
			}
			// The COM reference is released even on finalizer calls; this override does not call
			// base.Dispose.
			if (iAsyncKcpKey != null)
			{
				if (System.Runtime.InteropServices.Marshal.IsComObject(iAsyncKcpKey))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(iAsyncKcpKey);
			}
		}

		#endregion

		#region private methods

		private void LogKeyAction(LogDBEntries entry)
		{
			logBook.WriteFormattedEntry(ELogLevel.LogInfo, 
				LogType.TYPE_STATUS,
				LogCategory.CAT_KCP_KEY,
				DateTime.Now, (int)entry, "HardKey", entry.ToString(), "");
		}

		#endregion

		#region IKcpKeys Members

		public void Stop(bool buttonReleased)
		{
			iAsyncKcpKey.Stop(CreateCallback(),
				0, // iJobID
				EKInterpreter.ikInterpreter, //Indirect Mode to PC.
				buttonReleased);
			// Only key presses are logged, not the release.
			if(buttonReleased == false)
				LogKeyAction(LogDBEntries.LogStop);
		}

		public void StartPlus(bool buttonReleased)
		{
			iAsyncKcpKey.Start(CreateCallback(),
				0, // iJobID
				EKInterpreter.ikInterpreter, //Indirect Mode to KPC.
				false, //+
				buttonReleased);
			if(buttonReleased == false)
				LogKeyAction(LogDBEntries.LogStartPlus);
		}

		public void StartMinus(bool buttonReleased)
		{
			iAsyncKcpKey.Start(CreateCallback(),
				0, // iJobID
				EKInterpreter.ikInterpreter, //Indirect Mode to KPC.
				true, //-
				buttonReleased);
			if(buttonReleased == false)
				LogKeyAction(LogDBEntries.LogStartMinus);
		}

		public void Move6D(bool off)
		{
			iAsyncKcpKey.Move6D(CreateCallback(),
				0, // iJobID
				off);
		}

		public void MoveKey(int axis, bool plusDirection, int key, bool off)
		{
			iAsyncKcpKey.Move(CreateCallback(),
				0, //iJobID
				axis, //LandaliaVarProxy.KRCProcess.EKCoordSystem
				plusDirection, //Direction (+/-)
				key,
				off);
		}
		#endregion

		#region private helper methodes

		/// <summary>
		/// Create a kcp method call back object
		/// </summary>
		/// <returns></returns>
		private AsyncKcpKeyCallback CreateCallback()
		{
			// Each call gets a new callback that reports errors to the root model, and to no model
			// when the root is not an IKRCModel.
			BelneVel.KRCModel.IKRCModel model = this.parent.Root as BelneVel.KRCModel.IKRCModel;
			return new AsyncKcpKeyCallback(model);
		}

		#endregion
	}
}
