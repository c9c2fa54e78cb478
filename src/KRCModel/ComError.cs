using System.Runtime.InteropServices;
using BelneVel.KRCModel.Messages;
using PrimaryInterOp.Cross3Krc;

namespace BelneVel.KRCModel
{
	/// <summary>
	/// Turns a failed call of a controller service into the service's last error.
	/// </summary>
	public sealed class ComError
	{
		private ComError()
		{
		}

		public static KRCException Handling(IKSyncError service, COMException exception)
		{
			TKMessage message;
			service.GetLastError(out message);
			return new KRCException(new MessageDataImpl(message));
		}
	}
}
