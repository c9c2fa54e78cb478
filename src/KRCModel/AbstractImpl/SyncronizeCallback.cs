using System;
using System.ComponentModel;

namespace BelneVel.KRCModel.AbstractImpl
{
	/// <summary>
	/// Calls an event handler with the owner as sender, on the owner's thread where the owner is
	/// an ISynchronizeInvoke (a control, for instance).
	/// </summary>
	public sealed class SyncronizeCallback
	{
		private SyncronizeCallback()
		{
		}

		public static void Invoke(object owner, Delegate handler, object[] args)
		{
			if (handler == null)
				return;

			object[] handlerArgs = new object[args.Length + 1];
			handlerArgs[0] = owner;
			args.CopyTo(handlerArgs, 1);

			ISynchronizeInvoke synchronizer = owner as ISynchronizeInvoke;
			if (synchronizer != null && synchronizer.InvokeRequired)
				synchronizer.Invoke(handler, handlerArgs);
			else
				handler.DynamicInvoke(handlerArgs);
		}
	}
}
