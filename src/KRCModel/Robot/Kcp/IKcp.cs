namespace BelneVel.KRCModel.Robot.Kcp
{
	/// <summary>
	/// The teach pendant (KCP): its connection, display and keys.
	/// </summary>
	public interface IKcp
	{
		bool Connected { get; }
		int Brightness { get; set; }
		int Contrast { get; set; }
		IKcpKeys Keys { get; }
	}

	/// <summary>
	/// The keys of the teach pendant; each call is one press or release.
	/// </summary>
	public interface IKcpKeys
	{
		void Stop(bool buttonReleased);
		void StartPlus(bool buttonReleased);
		void StartMinus(bool buttonReleased);
		void Move6D(bool off);
		void MoveKey(int axis, bool plusDirection, int key, bool off);
	}
}
