/*
 * Forwards the movement requests of the robot model to the static KrcMotionCommands methods. There
 * are four motion kinds: PTP, LIN, LIN_REL and PTP_REL. Each kind has three overloads. The E6Axis
 * and Frame overloads turn their position into text with ToString, so the motion command always
 * receives a string.
 */
using BelneVel.KRCModel;
using BelneVel.KRCModel.CrossKrc;
using BelneVel.KRCModel.Robot;

namespace BelneVel.KRCModel.Robot.Movement
{
	public class MovementImpl : ModelElementImpl, IMovement
	{
		public MovementImpl(ModelElementImpl parent) : base(parent)
		{
		}


		#region IMovement Member
        public void Ptp(E6Axis position)
        {
            KrcMotionCommands.Ptp(position.ToString());            
        }

		public void Ptp(Frame position)
		{
			KrcMotionCommands.Ptp(position.ToString());            			
		}

		/// <summary>
		/// The string overloads pass the caller's text through unchanged, so the caller must supply
		/// it in whatever form KrcMotionCommands expects.
		/// </summary>
		public void Ptp(string position)
		{
		    KrcMotionCommands.Ptp(position);
		}

        public void Lin(E6Axis position)
        {
			KrcMotionCommands.Lin(position.ToString());            			
        }

		public void Lin(Frame position)
		{
			KrcMotionCommands.Lin(position.ToString());            			
		}

		public void Lin(string position)
		{
			KrcMotionCommands.Lin(position);            			
		}

        public void LinRel(E6Axis position)
        {
			KrcMotionCommands.LinRel(position.ToString());
        }

		public void LinRel(Frame position)
		{
			KrcMotionCommands.LinRel(position.ToString());
		}

		public void LinRel(string position)
		{
			KrcMotionCommands.LinRel(position);
		}

        public void PtpRel(E6Axis position)
        {
            KrcMotionCommands.PtpRel(position.ToString());            
        }

		public void PtpRel(Frame position)
		{
			KrcMotionCommands.PtpRel(position.ToString());
		}

		public void PtpRel(string position)
		{
			KrcMotionCommands.PtpRel(position);
		}
		#endregion
	}
}
