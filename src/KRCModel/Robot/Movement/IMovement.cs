namespace BelneVel.KRCModel.Robot.Movement
{
	/// <summary>
	/// Moves the robot to a position, given as axes, as a frame or as KRL text.
	/// </summary>
	public interface IMovement
	{
		void Ptp(E6Axis position);
		void Ptp(Frame position);
		void Ptp(string position);
		void Lin(E6Axis position);
		void Lin(Frame position);
		void Lin(string position);
		void PtpRel(E6Axis position);
		void PtpRel(Frame position);
		void PtpRel(string position);
		void LinRel(E6Axis position);
		void LinRel(Frame position);
		void LinRel(string position);
	}
}
