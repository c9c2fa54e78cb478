using System.Collections;

namespace BelneVel.KRCModel
{
	/// <summary>
	/// The root of the whole controller model, handed in by the library's caller as the parent of
	/// the robot. Its Messages take the errors that the model reports asynchronously.
	/// </summary>
	public interface IKRCModel
	{
		IList Messages { get; }
	}
}
